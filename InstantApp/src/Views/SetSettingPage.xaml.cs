/*
 * Lets the user pick one logo path for a Setting and passes the choice back through the Done
 * event. The Setting is kept in a field that hides the inherited BindingContext property, so
 * assignments here set this field, not the bindable context. SetItemsSource fills the picker and
 * preselects the first path. OnLogoDone raises Done with the Setting's value and pops the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using InstantClientLogic.Settings;
using static InstantClientLogic.Settings.Setting;
using Acr.UserDialogs;

namespace InstantApp.Views
{
    public partial class SetSettingPage : ContentPage
    {
        /// <summary>
        /// The new modifier hides Page.BindingContext. Code in this class reads and writes this
        /// Setting field instead.
        /// </summary>
        new Setting BindingContext;

		String EnteredPWD = null;
        ExportSetting.fail fail;
        ExportSetting.success success;

        public delegate void OnDone(string val);
        /// <summary>
        /// Initialised with an empty delegate so Done can be raised even with no subscribers.
        /// </summary>
        public event OnDone Done = delegate (string val) { };
        public SetSettingPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Only this constructor sets the Setting and fills the picker.
        /// </summary>
        public SetSettingPage(Setting s)
        {
            InitializeComponent();
            this.BindingContext = s;
            SetItemsSource();
            // The button HUD shows a saving text, then a saved text, with a 2000 duration
            // argument.
            btnSettingDone.AddButtonHud("Speichern...", "Gespeichert!", 2000);
        }
        
        void OnLogoDone(object sender, EventArgs e)
        {
            // Done is raised before the page is popped, so subscribers update while this page is
            // still on the stack.
            this.Done(this.BindingContext.value);
            Navigation.PopAsync();
        }
        void SetItemsSource()
        {
            // A null path list leaves the picker empty and the Setting's value unchanged.
            if (LogoHandler.GetAvailableLogoPaths() == null) return;
            List<string> list = LogoHandler.GetAvailableLogoPaths();
            pickerLogoSetup.ItemsSource = list;
            // Preselects the first path; for example, ["a.png","b.png"] gives "a.png", and an
            // empty list gives "".
            this.BindingContext.value = list.Count > 0 ? list[0] : "";
        }
    }
}
