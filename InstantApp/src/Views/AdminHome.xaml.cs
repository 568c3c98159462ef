/*
 * Shows an admin summary of the current event: its name, date range, and counts of teams,
 * tournaments, fields and matches, with warnings for teams without matches and tournaments without
 * teams. Each time the page appears, LoadData hands Handler.Current.ReLoad and the
 * DoneLoadingEvent callback to CallService. That callback stores the loaded event in _e and calls
 * BindData to fill the labels. The tap handlers push the list and edit pages, and OnBack opens the
 * master-detail menu.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantApp.Views.Controls;
using InstantClientLogic.Model;
using InstantApp.Views.Converter;
using System.Threading.Tasks;

namespace InstantApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminHome : iLBasePage
    {
        MasterDetailPage _md;
        private iLEvent _e;
        private const string DATE_FORMAT = "dd-MMM-yyyy";

        public AdminHome() : this(null)
        { }
        /// <summary>
        /// md may be null, which the parameterless constructor passes; OnBack then does nothing.
        /// </summary>
        public AdminHome(MasterDetailPage md)
        {
            _md = md;
            InitializeComponent();

            ReloadTimer.Cancel();
        }
        private async Task LoadData()
        {
            CallService(() => Handler.Current.ReLoad(), DoneLoadingEvent, null);
        }
        private void DoneLoadingEvent()
        {
            // When the reload leaves no event, _e and the labels keep their previous values.
            if (Handler.Current.Event != null)
            {
                _e = Handler.Current.Event;

                // BindData contains no await, so its whole body runs before its task is returned
                // and the wait ends at once.
                Task.WaitAll(
                    new Task[] { BindData() }
                );
            }
        }
        private async Task BindData()
        {
            lbTitle.Text = _e.Name;

            // An event that starts and ends on the same calendar day shows one date; otherwise it
            // shows "start - end", both in DATE_FORMAT.
            if (_e.EndDate.Date == _e.StartDate.Date)
                lbPreTitle.Text = _e.StartDate.Date.ToString(DATE_FORMAT);
            else
                lbPreTitle.Text = _e.StartDate.Date.ToString(DATE_FORMAT) + " - " + _e.EndDate.Date.ToString(DATE_FORMAT);

            // Teams
            slTeamsInfo.IsVisible = _e.Tournaments.Count > 0;
            // Placeholder teams are left out of this count, but the loop below checks every team,
            // placeholders included.
            lbTeamsInfo.Text = _e.Teams.FindAll(x => !x._IsPlaceholderTeam).Count.ToString() + ResX.Get("teamsUnit");

            int teamsWithoutMathes = 0;

            foreach (var t in _e.Teams)
            {
                if (t.__Matches.Count == 0)
                {
                    teamsWithoutMathes++;
                }
            }

            slTeamsWarnings.IsVisible = teamsWithoutMathes > 0;

            lbTeamsWarnings.Text = ResX.Format("teamPlaysNoMatches", teamsWithoutMathes);

            // Groups
            slGroupsInfo.IsVisible = _e.Tournaments.Count > 0;
            lbGroupsInfo.Text = _e.Tournaments.Count.ToString() + ResX.Get("tournamentUnit");

            int tnCount = 0;
            foreach (var tour in _e.Tournaments)
            {
                // A tournament counts as empty when no team carries its _id as _TournamentId.
                var res = _e.Teams.Where(x => x._TournamentId == tour._id).Any();
                if (!res)
                {
                    tnCount++;
                }
            }

            slGroupsWarnings.IsVisible = tnCount > 0;
            lbGroupsWarnings.Text = ResX.Format("emptyGroups", tnCount);


            // Fields
            slFieldsInfo.IsVisible = _e.Fields.Count > 0;
            lbFieldsInfo.Text = _e.Fields.Count.ToString() + ResX.Get("fieldsUnit");

            slMatchesInfo.IsVisible = _e.Matches.Count > 0;
            lbMatchesInfo.Text = ResX.Format("matchUnits", _e.Matches.Count);

            // The default DateTime is the earliest possible value, so it marks "no match seen";
            // with no matches, the last-start suffix is skipped.
            DateTime maxStartTime = new DateTime();

            foreach (var m in _e.Matches)
            {
                if (m.StartTime > maxStartTime)
                    maxStartTime = m.StartTime;
            }

            if (maxStartTime != new DateTime())
            {
                lbMatchesInfo.Text += " • " + ResX.Get("LastAt") + maxStartTime.ToString("dd-MMM HH:mm");
            }

            // The match warning row is always hidden and cleared.
            slMatchesWarnings.IsVisible = false;
            lbMatchesWarnings.Text = "";
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await LoadData();
        }
        protected override NotificationView GetNotificationView()
        {
            return NotificationControl;
        }
        public override async void OnBack(object sender, EventArgs e)
        {
            // Without a master-detail page, back does nothing here.
            if (_md != null)
                _md.IsPresented = true;
        }
        private async void OnTeams(object sender, EventArgs e)
        {
            await Navigation.PushAsync(Nav.Get(typeof(AdminListTeams)), true);
        }
        private async void OnFields(object sender, EventArgs e)
        {
            await Navigation.PushAsync(Nav.Get(typeof(AdminListFields)), true);
        }
        private async void OnGroups(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new AdminListTournaments(), true);
        }
        private async void OnMatches(object sender, EventArgs e)
        {
            await Navigation.PushAsync(Nav.Get(typeof(AdminListMatch)), true);
        }
        private async void OnEditEvent(object sender, EventArgs e)
        {
            // Takes the id from Handler.Current.Event, not from _e, so it reads whatever the
            // handler holds at tap time.
            await Navigation.PushAsync(new AdminEditEvent(Handler.Current.Event._id), true);
        }
    }
}
