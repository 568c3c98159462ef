/*
 * Shows the current tournament's teams, leaving out placeholder teams and ordering the rest by
 * seeding. Init runs on construction and again each time the page appears, so the list and
 * subheading follow whatever tournament Handler.Current holds. Choosing a tournament through the
 * modal picker writes the choice back into Handler.Current and refilters the list. Tapping a team
 * opens it for editing, and new teams can only be created while the event is in planning status.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantClientLogic.Model;
using System.Collections.ObjectModel;
using InstantApp.Views.Controls;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminListTeams: iLBasePage
	{
        /// <summary>
        /// Stays null until a tournament is set; when no tournament is selected, the previous
        /// collection is kept.
        /// </summary>
        ObservableCollection<iLTeam> TeamsFiltered;
        public AdminListTeams()
		{
			InitializeComponent ();
            theList.BindingContext = TeamsFiltered;
            Init();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Init();
        }

        void Init()
        {
            FilterTeamsOnTournament();
            theList.ItemsSource = TeamsFiltered;
            // The subheading is only set when the tournament has a non-empty id.
            if (String.IsNullOrEmpty(Handler.Current.Tournament?._id)) { return; }
            HeaderTile.SubHeading = Handler.Current.Event.GetTournamentWithId(Handler.Current.Tournament?._id).Name;
        }

        void FilterTeamsOnTournament()
        {
            if (Handler.Current.Tournament != null)
            {
                // A new collection is built on every call, so ItemsSource has to be reassigned
                // below.
                TeamsFiltered = new ObservableCollection<iLTeam>(from p in Handler.Current.Event.Teams
                                                                 where p._TournamentId == Handler.Current.Tournament._id && p._IsPlaceholderTeam== false
                                                                 orderby p.Seedning
                                                                 select p);
            }
            theList.ItemsSource = TeamsFiltered;
        }
        async void OnSelectTournament(object sender, EventArgs e)
        {
            var selectPage = new SelectTournmentPage(false);
            selectPage.OnOkDelegate += OnGroupSelected;
            await Navigation.PushModalAsync(selectPage);
        }

        public async void OnGroupSelected(object sender, EventArgs tourEA)
        {
            // The cast throws InvalidCastException if the picker raises any other EventArgs type.
            Handler.Current.Tournament = ((SelectTournmentPage.TournmentEventArgs)tourEA).theSelectedTournament;
            HeaderTile.SubHeading = Handler.Current.Tournament?.Name;
            FilterTeamsOnTournament();

        }

        public override async void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        async void OnCreate(object sender, EventArgs e)
        {
            // Once the event is past planning, an alert is shown instead.
            if (Handler.Current.Event.IsStatusPlan)
            {
                await Navigation.PushAsync(new AdminEditTeam(), true);
            } else
            {
                await DisplayAlert(Converter.ResX.Get("Attention"), Converter.ResX.Get("WarningEventIsLive"), Converter.ResX.Get("Ok"));
            }
        }
        async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight left by the tap.
            theList.SelectedItem = null;
            if (e.Item == null) { return; }
            var editPage = new AdminEditTeam(((iLTeam)e.Item)._id);
            await Navigation.PushAsync(editPage, true);
        }
    }
}
