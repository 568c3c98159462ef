/*
 * Shows the teams of the current tournament as a grouped list, with one section per tournament
 * group, on a Xamarin.Forms page. FilterTeamsOnGroup rebuilds the shared model collection from
 * Handler.Current and assigns it to theList. The page calls it on construction, on appearing,
 * after a pull-to-refresh reload, after a tournament is chosen, on update and after a team tap.
 * Tapping a team toggles Handler.Current.Team. The heading's center action opens a modal
 * tournament picker whose OK delegate switches the tournament.
 */
using System;
using System.Linq;
using InstantApp.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using InstantClientLogic.Model;
using System.Collections.ObjectModel;
using System.Windows.Input;
using InstantApp.Views.Converter;

namespace InstantApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserListTeams : iLBasePage
    {
        /// <summary>
        /// The same instance is cleared and refilled on each rebuild rather than replaced.
        /// </summary>
        protected ObservableCollection<Group> model = new  ObservableCollection<Group>();
        protected ObservableCollection<iLTeam> TeamsFiltered;

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Starts true and is flipped by OnScoreTapped; ForceLayout makes the page lay out its
        /// children again after the change.
        /// </summary>
        private bool _showScoreMode = true;

        public bool ShowScoreMode
        {
            get { return _showScoreMode; }
            set
            {
                _showScoreMode = value;
                OnPropertyChanged(nameof(ShowScoreMode));
                ForceLayout();
            }
        }

        /// <summary>
        /// Each read builds a new Command; IsRefreshing brackets the reload so the list's refresh
        /// indicator ends once the rebuilt data is in place.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    await Handler.Current.ReLoad();
                    FilterTeamsOnGroup();
                    IsRefreshing = false; 
                });
            }
        }


        public UserListTeams()
        {
            InitializeComponent();

            // The list's bindings, such as RefreshCommand, IsRefreshing and ShowScoreMode, resolve
            // against this page.
            theList.BindingContext = this;            
            Init();

            Heading.OnCenterClicked += OnSelectTournament;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            theList.BindingContext = this;            
            Init();
        }

        protected override NotificationView GetNotificationView()
        {
            return NotificationControl;
        }

        private void Init()
		{

			// The spinner is switched on before the rebuild and off after it within the same call.
			ActivitySpinner.IsRunning = true;
			ActivitySpinner.IsVisible = true;
            Heading.SubHeading = Handler.Current.Tournament?.Name;
            // With one tournament or none, the heading's center tap is not enabled, so the picker
            // cannot be opened from there.
            Heading.EnableCenterAction = Handler.Current.Event.Tournaments.Count > 1;

            FilterTeamsOnGroup();

            ActivitySpinner.IsRunning = false;
			ActivitySpinner.IsVisible = false;
		}

        public bool ShowTable
        {
            get { return true;  }
        }

        public bool ShowCup
        {
            // Null-checked at each level, so a missing handler or tournament gives false instead
            // of throwing.
            get { return Handler.Current != null && Handler.Current.Tournament != null && Handler.Current.Tournament._TypeId == "CUP"; }
        }

        private void FilterTeamsOnGroup()
        {
            // Without a tournament nothing is cleared or rebound, so the list keeps whatever it
            // showed before.
            if (Handler.Current.Tournament != null)
            {
                model.Clear();
                foreach (var g in Handler.Current.Tournament.Groups)
                {
                    var group = new Group { Type = g._TypeId };
                    // A single-group tournament leaves Heading at "". With several groups, an "RR"
                    // group named A becomes the MatchGroup text plus " A"; other types get the
                    // group name only when CL_PlayBFinals is set, followed by a space and the
                    // MatchPlayoff text.
                    if (Handler.Current.Tournament.Groups.Count > 1)
                    {
                        if (group.Type == "RR")
                            group.Heading = ResX.Get("MatchGroup") + " " + g.Name;
                        else
                        {
                            if (Handler.Current.Tournament.CL_PlayBFinals)
                                group.Heading += g.Name;
                            group.Heading += " " + ResX.Get("MatchPlayoff");
                        }
                    }

                    if (group.Type == "CUP")
                    {
                        // Cup groups rank teams by MadeItTo, highest first.
                        foreach (var team in Handler.Current.Event.Teams.Where(t => t._GroupId == g._id).OrderByDescending(t => t.MadeItTo))
                        {
                            var teamItem = new viewTeam { Type = group.Type, Team = team };
                            group.Add(teamItem);
                        }

                    }
                    else
                    {
                        // Standings order by Points, then GoalDiff, then GoalPos, all descending.
                        // For example, two teams on 6 points with goal differences +3 and +1 list
                        // the +3 team first.
                        foreach (var team in Handler.Current.Event.Teams.Where(t => t._GroupId == g._id)
                                                                        .OrderByDescending(t => t.Points)
                                                                        .ThenByDescending(t => t.GoalDiff)
                                                                        .ThenByDescending(t => t.GoalPos))
                        {
                            var teamItem = new viewTeam { Type = group.Type, Team = team };
                            group.Add(teamItem);
                        }
                    }

                    model.Add(group);
                }


                theList.ItemsSource = model;
            }
        }

        /// <summary>
        /// Each row pairs a team with the type id of the group it was placed in.
        /// </summary>
        public class viewTeam
        {
            public iLTeam Team { get; set; }
            public string Type { get; set; } = "none";
        }

        /// <summary>
        /// A group is itself a collection of rows, carrying the heading and type needed for a
        /// grouped list source.
        /// </summary>
        public class Group : ObservableCollection<viewTeam>
        {
            public string Heading { get; set; } = "";
            public string Type { get; set; } = "";

        }

        private async void OnSelectTournament(object sender, EventArgs e)
        {
            var selectTournament = new SelectTournmentPage(false);
            selectTournament.OnOkDelegate += OnGroupSelected;
            await Navigation.PushModalAsync(selectTournament);
        }

        public async void OnGroupSelected(object sender, EventArgs tourEA)
        {
            // The cast throws if the picker raises the delegate with any other EventArgs type.
            var theTourEA = (SelectTournmentPage.TournmentEventArgs)tourEA;

            // A null selection leaves the current tournament and list unchanged.
            if (theTourEA.theSelectedTournament != null)
            {
                Handler.Current.Tournament = theTourEA.theSelectedTournament;
                Heading.SubHeading = Handler.Current.Tournament?.Name;
                FilterTeamsOnGroup();
            }
        }

        public async override void OnBack(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        public async void OnScoreTapped(object sender, EventArgs e)
        {
            ShowScoreMode = !ShowScoreMode;
        }

        private async void OnUpdate(object sender, EventArgs e)
        {
            FilterTeamsOnGroup();
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection means the tap alone drives Handler.Current.Team.
            theList.SelectedItem = null;

            if (e.Item == null)
            {
                return;
            }
            var previousTeam = Handler.Current.Team;

            // Tapping the team already selected (same _id) clears it; tapping any other team
            // selects that one. With A selected, tapping A gives null and tapping B gives B.
            if (Handler.Current.Team?._id != ((viewTeam)e.Item)?.Team._id)
                Handler.Current.Team = ((viewTeam)e.Item).Team;
            else
                Handler.Current.Team = null;

            ShowPin(Handler.Current.Team,previousTeam);
          }

        private void ShowPin(iLTeam current,iLTeam old)
        {
            // Detaching first makes the later assignment of the same model instance a real change
            // of ItemsSource.
            theList.ItemsSource = null;
            FilterTeamsOnGroup();
          }
    }
}
