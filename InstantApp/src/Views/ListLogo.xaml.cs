/*
 * Shows a single "Logo" setting in a list. Tapping it opens SetSettingPage; when that page reports
 * Done, the chosen value is stored on the Setting and getValue runs again. Each appearance
 * rebuilds the one-item list. On the first view without a logged-in player, it redirects to Login
 * instead.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListLogo : ContentPage
	{
        public bool FirstView = false;
		public ListLogo ()
		{
			InitializeComponent ();

            // Runs on every appearance, so the list is rebuilt each time with a fresh Setting
            // object.
            Appearing += (object sender, EventArgs e) =>
            {
                if (FirstView)
                {
                    if (!PlayerDb.Current.IsLoggedIn)
                    {
                        Navigation.PushAsync(Nav.Get(typeof(Login)), false);
                        return;
                    }
                    UserDialogs.Instance.Loading().Hide();
                }

                FirstView = false;
                UserDialogs.Instance.Loading("Loading Location...");
                lv.ItemsSource = null;
                List<Setting> settings = new List<Setting>();
                Setting setting;

                // The only entry, a Setting of type logo under the key "Logo".
                setting = new Setting() { key = "Logo", type = SettingType.logo};
                settings.Add(setting);


                // getValue hides the HUD opened above. It contains no await, so it finishes before
                // the list is bound.
                getValue();
                lv.ItemsSource = settings;


            };




		}

        private async void OnSelect(object sender, ItemTappedEventArgs e)
        {
            Setting s = e.Item as Setting;
            var page = new SetSettingPage(s);
            // Receives the picked path from SetSettingPage and writes it onto the tapped Setting
            // before re-reading.
            page.Done += delegate (string val) {
                s.value = val;
                getValue();
            };
            await Navigation.PushAsync(page);
            Nav.Reset();
        }
        private async void getValue()
        {

            // Reads the shared app settings dictionary from the settings singleton.
            Dictionary<string, string> dict = InstantClientLogic.Settings.Setting.Current.AppSetting;

            // Builds a LogoHandler over that dictionary.
            Helpers.LogoHandler logoHandler = new Helpers.LogoHandler(dict);


            UserDialogs.Instance.Loading().Hide();

        }
    }
}
