/*
 * Shows a list that is filtered to the current field when one is set, and unfiltered under the
 * current tournament's name otherwise. Tapping the heading's center opens a modal tournament
 * picker. Its result is written into the shared Handler.Current state and the list is refiltered.
 * SetVisibility re-reads that state at construction and on each appearance.
 */
using InstantApp.Views.Controls;
using InstantClientLogic.Model;
using InstantClientLogic.Services;

using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserListMatch : iLBasePage
    {
        public UserListMatch()
        {
            InitializeComponent();
            // A tap on the heading's center opens the picker, but only while EnableCenterAction is
            // true.
            Heading.OnCenterClicked += OnSelectTournament;

            SetVisibility();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetVisibility();
            theList.FilterOnGroup(Handler.Current.Field);
        }

        protected override NotificationView GetNotificationView()
        {
            return NotificationControl;
        }

        void SetVisibility()
        {
            theList.FilterOnGroup(Handler.Current.Field);
            if (FilterOnSelectedField)
            {
                Heading.SubHeading = Handler.Current.Field.Name;
                // With a field selected, the user can always reopen the picker to change it.
                Heading.EnableCenterAction = true;

            }
            else
            {
                Heading.SubHeading = Handler.Current.Tournament?.Name;
                if (Handler.Current.Event.Tournaments.Count == 0)
                    Heading.EnableCenterAction = false;
                else
                    Heading.EnableCenterAction = Handler.Current.Event.Tournaments.Count > 1 || Handler.Current.Tournament._FieldIds.Contains(";");
            }
        }

        async void OnSelectTournament(object sender, EventArgs e)
        {
            SelectTournmentPage theSelPage = new SelectTournmentPage(true);
            // Subscribe before pushing, so the picker's OK result reaches OnGroupSelected.
            theSelPage.OnOkDelegate += this.OnGroupSelected;
            await Navigation.PushModalAsync(theSelPage);
        }

        public bool FilterOnSelectedField
        {
            get => Handler.Current.Field != null;
        }

        public async void OnGroupSelected(object sender, EventArgs tourEA)
        {
            Handler.Current.Tournament = ((SelectTournmentPage.TournmentEventArgs)tourEA).theSelectedTournament ?? Handler.Current.Tournament;
            theList.FilterOnGroup(null);

            var ea = (SelectTournmentPage.TournmentEventArgs)tourEA;
            // Choosing a tournament clears the field and removes the filter. Choosing only a field
            // keeps the tournament and filters the list on that field.
            if (ea.theSelectedTournament != null)
            {
                Handler.Current.Tournament = ea.theSelectedTournament;
                Handler.Current.Field = null;
                Heading.SubHeading = Handler.Current.Tournament?.Name;
                theList.FilterOnGroup(null);
            }
            else
            {
                Handler.Current.Field = ea.theSelectedField;
                Heading.SubHeading = Handler.Current.Field.Name;
                theList.FilterOnGroup(Handler.Current.Field);
            }
        }

        async void OnOverview(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AdminMatchOverview(false), true);
        }
    }
}
