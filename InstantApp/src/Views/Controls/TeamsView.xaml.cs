/*
 * Shows the teams of the current event's selected tournament as a ranked list, read from the
 * shared Handler.Current state. Init filters the teams, sorts them by points, goal difference and
 * goals scored, or by MadeItTo for cup tournaments, and sets which header and selector rows are
 * visible. Choosing another group through a modal page writes Handler.Current.Tournament and runs
 * Init again. Tapping a team toggles Handler.Current.Team and rebuilds the list.
 */
using System;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Linq;
using InstantClientLogic.Model;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace InstantApp.Views.Controls
{
    public partial class TeamsView : ContentView
    {
        public TeamsView()
        {
            InitializeComponent();

            theList.BindingContext = Handler.Current.Event;

            Init();
            
           
        }

        public Color SeparatorColor
        {
            get; set;
        }
        
        private void Init()
        {
            lblGroup.Text = Handler.Current.Tournament?.Name;
            
            // When no tournament is set, TeamsFiltered keeps its previous value, which is null on
            // the first call, so the list and group selector are left unchanged.
            FilterTeamsOnGroup();
            
            //Results nach Punkte, GoalDiff, GoalPos sortiert, Cups nach Weiterkommen
            if (TeamsFiltered != null)
            {
                // This replaces the source that FilterTeamsOnGroup just set, so cup groups are
                // shown in MadeItTo order instead of points order.
                if (ShowCup)
                    theList.ItemsSource = TeamsFiltered.OrderByDescending(t => t.MadeItTo);
                else
                    theList.ItemsSource = TeamsFiltered
                        .OrderByDescending(t => t.Points)
                        .ThenByDescending(t => t.GoalDiff)
                        .ThenByDescending(t => t.GoalPos);


                // The group picker is only useful when the event has more than one tournament to
                // switch between.
                if (Handler.Current.Event.Tournaments.Count > 1)
                {
                    stackSelectGroup.IsVisible = true;
                }
                else
                    stackSelectGroup.IsVisible = false;
            }
            
            stackTableHeading.IsVisible = ShowTable;
        }

        public bool ShowTable
        {
            get
            {
                // TeamsFiltered is sorted by points, so index 0 holds the top team. If it has 0
                // points, as when every team is still at 0, the table heading is hidden.
                return 
                    TeamsFiltered != null && 
                    TeamsFiltered.Count > 0 && 
                    TeamsFiltered[0].Points != 0;
            }
        }

        public bool ShowCup
        {
            get
            {
                return 
                    Handler.Current.Tournament != null && 
                    Handler.Current.Tournament._TypeId == "CUP";
            }
        }

        ObservableCollection<iLTeam> TeamsFiltered;

        private void FilterTeamsOnGroup()
        {
            
            if (Handler.Current.Tournament != null)
            {
                {
                    TeamsFiltered = new ObservableCollection<iLTeam>(
                                            Handler.Current.Event.Teams
                                                .Where(p => p._TournamentId == Handler.Current.Tournament._id)
                                                .OrderByDescending(t => t.Points)
                                                .ThenByDescending(t => t.GoalDiff)
                                                .ThenByDescending(t => t.GoalPos)

                                            );

                    theList.ItemsSource = TeamsFiltered;
                }
            }
        }

        async void OnSelectGroup(object sender, EventArgs e)
        {
            SelectTournmentPage s = new SelectTournmentPage(false);
            s.OnOkDelegate += OnGroupSelected;
            await Navigation.PushModalAsync(s);
        }
        
        public async void OnGroupSelected(object sender, EventArgs tourEA)
        {
            // The cast assumes the page raises TournmentEventArgs. Any other EventArgs type throws
            // InvalidCastException.
            Handler.Current.Tournament = ((SelectTournmentPage.TournmentEventArgs)tourEA).theSelectedTournament;

            lblGroup.Text = Handler.Current.Tournament?.Name;

            Init();
        }

        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the row highlight, so the tap acts only as a toggle.
            theList.SelectedItem = null;
            if (e.Item == null)
                return;

            iLTeam oldTeam = Handler.Current.Team;

            // Tapping the already selected team clears Handler.Current.Team. Tapping any other
            // team makes it the current team.
            if (Handler.Current.Team?._id != ((iLTeam)e.Item)?._id)
                Handler.Current.Team = (iLTeam)e.Item;
            else
                Handler.Current.Team = null;

            ShowPin(Handler.Current.Team, oldTeam);
        }

        private void ShowPin(iLTeam current, iLTeam old)
        {
            // Setting the source to null before assigning it again makes the list rebuild every
            // row after the team change.
            theList.ItemsSource = null;
            theList.ItemsSource = ShowCup ? TeamsFiltered.OrderByDescending(t => t.MadeItTo) : TeamsFiltered
                                                .OrderByDescending(t => t.Points)
                                                .ThenByDescending(t => t.GoalDiff)
                                                .ThenByDescending(t => t.GoalPos);
        }
    }
}
