/*
 * Shows the user list in result mode for the current tournament. Tapping the heading's center
 * opens SelectTournmentPage modally, and its OK delegate sets Handler.Current.Tournament and
 * refilters the list. The subheading shows the tournament name. The center action is enabled only
 * when the event has more than one tournament.
 */
using System;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using InstantApp.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;


namespace InstantApp.Views {

    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class UserListResults : iLBasePage {
        // List and Menus
        public UserListResults () {
            InitializeComponent ();
            // Result mode is set before SetVisibility first filters the list.
            this.theList.IsResultMode = true;
            this.Heading.OnCenterClicked += OnSelectTournament;
            this.SetVisibility();
        }

        protected override void OnAppearing() {
            base.OnAppearing ();
            // Runs again on every appearance, so the heading and list follow a tournament changed
            // while this page was hidden.
            this.SetVisibility ();
            this.theList.FilterOnGroup (null);
        }

        protected override NotificationView GetNotificationView (){
            return NotificationControl;
        }

        private void SetVisibility () {
            this.theList.FilterOnGroup (null); // restore to current                   
            this.Heading.SubHeading = Handler.Current.Tournament?.Name;
            // Example: an event with a single tournament disables the center tap, so the selection
            // page cannot be opened.
            this.Heading.EnableCenterAction = Handler.Current.Event.Tournaments.Count>1;
        }

        private async void OnSelectTournament (object sender, EventArgs e) {
            var thePage = new SelectTournmentPage (false);
            thePage.OnOkDelegate += this.OnGroupSelected;
            await this.Navigation.PushModalAsync (thePage, true);
        }

        public async void OnGroupSelected (object sender, EventArgs tourEA) {
            // The args must be SelectTournmentPage.TournmentEventArgs, or the cast throws.
            Handler.Current.Tournament = ((SelectTournmentPage.TournmentEventArgs)tourEA).theSelectedTournament;
            this.Heading.SubHeading = Handler.Current.Tournament?.Name;
            this.theList.FilterOnGroup (null);
        }

        /**
        * Results navigation
        *
        */

        private async void OnOverview (object sender, EventArgs e) {
            // A new AdminMatchOverview is pushed on each tap rather than one cached by Nav.
            await this.Navigation.PushAsync (new AdminMatchOverview(false), true);
        }
    }
}
