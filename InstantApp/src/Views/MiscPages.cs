/*
 * Holds the reporting login page, three value converters used from XAML bindings, and a
 * diagnostics page. ResultLogin checks a name and PIN against the current event's PinResults and
 * turns each invalid field pink. When both are valid it stores them and records a recent-event
 * entry. The converters all return strings, chosen by the reporting unlock state, by a
 * case-insensitive match of the bound value, or by whether the bound id is the followed team.
 * DevInfo builds labels showing the cultures, the current event and team, and configuration
 * values.
 */
using System;

using InstantApp.Views.Controls;
using InstantClientLogic;
using InstantClientLogic.Services;
using InstantClientLogic.Model;
using InstantClientLogic.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter.Analytics;
using InstantApp.Views.Converter;

namespace InstantApp.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ResultLogin : iLBasePage {

        /*
        * Constructor
        *
        */
        public ResultLogin () {
            InitializeComponent ();
            // Prefills the name stored by an earlier login. For admins this may be the "Adm"
            // default.
            this.txtName.Text = PINHandler.LoadReportingName ();
            ReloadTimer.Cancel ();
        }

        public override async void OnBack (object sender, EventArgs e) {
            await this.Navigation.PopAsync (); // close the page
        }

        /*
        * Validate input data
        *
        * return <True/False>  True if valid
        */
        bool IsValid () {
            // notSet and original both start as Aqua, so the first call captures the entry's real
            // background. That color is then used to restore any field that becomes valid again.
            if (this.original == this.notSet) this.original = this.txtName.BackgroundColor;
            var result = true;
            if (string.IsNullOrEmpty(this.txtName.Text)) {
                this.txtName.BackgroundColor = this.error;
                result = false;
            } else
                this.txtName.BackgroundColor = this.original;

            if (this.original == this.notSet) this.original = this.txtName.BackgroundColor;
            // The typed PIN is encrypted and compared with the event's PinResults, so the match
            // works on the encrypted form. An empty PIN always fails.
            var pin = iLEvent.Encrypt (this.txtPin.Text);
            if (string.IsNullOrEmpty (this.txtPin.Text) || pin != Handler.Current.Event.PinResults) {
                this.txtPin.BackgroundColor = this.error;
                result = false;
            } else
                this.txtPin.BackgroundColor = this.original;
            // Both fields are checked before returning, so every invalid field is highlighted in
            // one pass.
            return result;
        }

        /*
        * OK button pressed, validate then store the reporting name and PIN
        *
        * param <EventArgs> e - unused
        */
        private async void OnOK (object sender, EventArgs e) {
            if (this.IsValid ()) {
                PINHandler.StoreReportingName (this.txtName.Text);
                // Stored in encrypted form, matching how IsValid compared it.
                PINHandler.StoreReportingPIN (iLEvent.Encrypt (this.txtPin.Text));
                RecentHandler.Add (Handler.Current.Event._id, RecentHandler.RecentType.Reporting);
                await this.Navigation.PopAsync (true); // close the page
                iLBasePage.ShowMessage (ResX.Get ("ReportingEnabledTitle"), ResX.Get ("ReportingEnabledMsg"));
            }
        }

        protected override NotificationView GetNotificationView (){
            return NotificationControl;
        }

        /// <summary>
        /// notSet marks original as not yet captured. error is the highlight color for invalid
        /// fields.
        /// </summary>
        private Color notSet = Color.Aqua, original = Color.Aqua, error = Color.Pink;
    }

    /// <summary>
    /// Ignores the bound value and parameter and returns the text "true" or "false" from
    /// PINHandler.IsReportingUnlocked.
    /// </summary>
    class IsResultReporting:IValueConverter{

        #region IValueConverter implementation

        object IValueConverter.Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var ETrue = "true";
            var EFalse = "false";
            
            if(PINHandler.IsReportingUnlocked)
                return ETrue;
            else
                return EFalse;
        }

        object IValueConverter.ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back throws, so bindings using this converter must be one-way.
            throw new NotImplementedException ();
        }

        #endregion
    }

    /**
     * Returns the first parameter if value equals (ignoring case) one of the
     * further comma-separated parameters, otherwise the second
     */
    class IsEqual : IValueConverter {
        object IValueConverter.Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var ETrue="true";
            var EFalse="false";
            // Example: with parameter "Yes,No,a,b", a value of "B" returns "Yes" and "x" returns
            // "No". With two parts or fewer, the defaults "true" and "false" apply and there is
            // nothing to match, so the result is "false".
            var p = ((string)parameter).Split (',');
            if (p.Length>2) {
                ETrue = p [0];
                EFalse = p [1];
            }
            for(int i=2;i<p.Length;i++)
                if (value.ToString().ToLower()==p[i].ToLower())
                    return ETrue;
            return EFalse;
        }

        object IValueConverter.ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException ();
        }
    }

    /**
     * Returns the first parameter if value is the id of the followed team,
     * otherwise the second
     */
    class IsSelectedTeam : IValueConverter {
        object IValueConverter.Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The parameter needs at least two comma-separated parts. With "Selected,Normal", a
            // value equal to the followed team's _id returns "Selected". Any other value, or no
            // followed team, returns "Normal".
            var p = ((string)parameter).Split (',');
            if (Handler.Current.Team != null && (string)value == Handler.Current.Team._id)
                return p [0];
            return p [1];
        }

        object IValueConverter.ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException ();
        }
    }

    public partial class DevInfo : ContentPage {
        public DevInfo () {
            InitializeComponent ();
            Cultures ();
        }
        private async void OnClose (object sender, EventArgs e) {
            await this.Navigation.PopAsync (); // close the page
        }

        /// <summary>
        /// Labels are added in this order. The two team lines appear only when a team is followed.
        /// </summary>
        private void Cultures () {
            var c = System.Globalization.CultureInfo.CurrentCulture.ToString ();
            var lbl = new Label () { Text = "Culture: " + c};
            this.stack.Children.Add(lbl);
            var c2 = System.Globalization.CultureInfo.CurrentUICulture.ToString ();
            var lbl2 = new Label() { Text = "UI Culture: " + c2};
            this.stack.Children.Add(lbl2);
            // Handler.Current.Event is dereferenced without a check, so this page expects a
            // current event to be set.
            this.stack.Children.Add(new Label() { Text="Current Event Name: " + Handler.Current.Event.Name});
            this.stack.Children.Add(new Label() { Text = " - ID: "+ Handler.Current.Event._id });
            if(Handler.Current.Team != null){
                this.stack.Children.Add(new Label() { Text="Following Name: " + Handler.Current.Team.Name});
                this.stack.Children.Add(new Label() { Text = " - ID: "+ Handler.Current.Team._id });
                
            }
            this.stack.Children.Add(new Label() { Text = "SeviceURL: " + Configuration.GetBaseUrl(Handler.Current.Event.ServiceURL) });
            this.stack.Children.Add(new Label() { Text = "Reload: " + Configuration.RELOAD_TIME.ToString() });
            this.stack.Children.Add(new Label() { Text = "IsTesting: " + Configuration.IsTesting.ToString() });
        }       
        
    }
}
