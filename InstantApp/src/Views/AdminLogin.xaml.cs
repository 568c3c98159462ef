/*
 * Lets the user unlock admin access for the current event with an email and PIN. The constructor
 * fills both fields from PINHandler storage. OnOK stores whatever was typed and then calls
 * PINHandler.UnlockAdmin. On success it also records reporting credentials and a recent-event
 * entry. Failed attempts are counted, and the third failure in a row closes the page.
 */
using System;

using InstantApp.Views.Controls;
using InstantApp.Views.Converter;
using InstantClientLogic.Services;
using InstantClientLogic.Model;
using InstantClientLogic.Helpers;
using Microsoft.AppCenter.Analytics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Essentials;

namespace InstantApp.Views {
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class AdminLogin : iLBasePage {




        /// <summary>
        /// Static, so the failure count survives closing and reopening the page. It resets to zero
        /// on success and after the third failure.
        /// </summary>
        private static int loginAttempts;



        /*
         * Constructor
         *
         */
        public AdminLogin () {
            InitializeComponent ();
            this.login.Text = PINHandler.LoadAdminEmail ();
            var pin = PINHandler.LoadAdminPIN ();
            // The PIN is kept in its iLEvent.Encrypt form, so it is passed through iLEvent.Decrypt
            // before display. A missing or empty stored PIN leaves the field blank.
            if (!string.IsNullOrEmpty(pin)) this.txtPin.Text = iLEvent.Decrypt (pin);
            ReloadTimer.Cancel ();
        }

        public override async void OnBack (object sender, EventArgs e) {
            await this.Navigation.PopAsync (); // close the page
        }

        private async void OnOK (object sender, EventArgs e) {
            // Both values are stored before the unlock check and stay stored whether or not the
            // check succeeds.
            PINHandler.StoreAdminEmail (this.login.Text);
            PINHandler.StoreAdminPIN (iLEvent.Encrypt (this.txtPin.Text));
            
            if(PINHandler.UnlockAdmin()) 
            {
                // The "Adm" reporting name is set only when no reporting PIN has been stored yet.
                // The event's __ReportingPIN is stored encrypted either way, so an admin login
                // always leaves reporting credentials in place.
                if(string.IsNullOrEmpty(PINHandler.LoadReportingPIN()))
                    PINHandler.StoreReportingName("Adm");
                PINHandler.StoreReportingPIN (iLEvent.Encrypt (Handler.Current.Event.__ReportingPIN));
                RecentHandler.Add((Handler.Current.Event)._id, RecentHandler.RecentType.Admin);
                loginAttempts = 0;
                ((AdminHomeMenu)Nav.Get (typeof(AdminHomeMenu))).LoginFailed = false;
                await this.Navigation.PopAsync (true); // close the page
                iLBasePage.ShowMessage (ResX.Get("WelcomeTitle"), ResX.Get("WelcomeMsg"));
            }
            else {
                // wrong PIN often enough and the page closes (user can try 3 times)
                loginAttempts++;
                iLBasePage.ShowMessage (ResX.Get("ErrorTitle"), ResX.Get("IncorrectLoginMsg"), NotificationCenter.Info.Type.Error);
                // Example: after two earlier failures this one makes loginAttempts 3. The alert is
                // shown, the counter goes back to 0, and the page closes.
                if (loginAttempts >= 3) {
                    loginAttempts = 0;
                    await this.DisplayAlert (ResX.Get("WarningTitle"), ResX.Get("InvalidDataWrn"), ResX.Get("Ok"));
                    await this.Navigation.PopAsync (true); // close the page
                }
            }
        }


        private async void OnPasswordReset (object sender, EventArgs e) {
            // DisplayAlert with two buttons returns true only for Ok. Only then is a reset
            // requested for the current event.
            if (await this.DisplayAlert (ResX.Get("WarningTitle"), ResX.Get("WarningPINEmail"), ResX.Get("Ok"), ResX.Get("Cancel"))) {
                await ResetPWServices.Reset(Handler.Current.Event);
            }
        }

        protected override NotificationView GetNotificationView (){
            return NotificationControl;
        }

    }
}
