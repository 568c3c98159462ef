/*
 * Home page that fills four summary tiles from the shared model handler: the event with its dates,
 * the user's team, the team's next planned match and its finished or live results. Each appearance
 * loads the tiles, registers an app link for the current event and subscribes to EventChanged.
 * Each disappearance deactivates the link and unsubscribes. Tile refreshes are always marshalled
 * onto the main thread, and each refresh ends by checking for a newer result to announce. The tile
 * taps push list pages obtained from Nav.Get.
 */
using InstantApp.Views.Controls;
using InstantClientLogic;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Model = InstantClientLogic.Model;

namespace InstantApp.Views
{
	public partial class UserHome2 : iLBasePage
	{
        /// <summary>
        /// Null when the page is built with the parameterless constructor; OnBack then does
        /// nothing.
        /// </summary>
        private MasterDetailPage _md;
        private AppLinkEntry _appLink;

        public UserHome2 () : this(null)
		{
        }
        public UserHome2 (MasterDetailPage md)
        {
            _md = md;
		    InitializeComponent ();
            // Restarts the shared reload timer each time a page instance is built.
            Model.ReloadTimer.Restart();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            
            // Only queues EventUpdated on the main thread, so the tiles are not filled yet when
            // the link is built below.
            LoadData();
            // Rebuilt on every appearance, so the link follows the current event's id and name.
            _appLink = new AppLinkEntry()
            {
                AppLinkUri = new Uri("https://dorvitor.example/event/" + Model.Handler.Current.Event._id),
                Description = "dorviTor - create, plan, schedule, run tournaments",
                Title = Model.Handler.Current.Event.Name,
                Thumbnail = ImageSource.FromFile("dorvitor.png"),
                IsLinkActive = true,
            };
            // Failures to register the link are ignored.
            try
            {
                Application.Current.AppLinks.RegisterLink(_appLink);
            }
            catch { }
            // Paired with the removal in OnDisappearing, so repeated appearances do not stack
            // handlers.
            Model.Handler.Current.EventChanged += EventChangedListner;
        }

        protected override NotificationView GetNotificationView()
        {
            return NotificationControl;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Marked inactive and then registered again, so the registration carries the inactive
            // state.
            _appLink.IsLinkActive = false;
            try
            {
                Model.Handler.Current.EventChanged -= EventChangedListner;
                Application.Current.AppLinks.RegisterLink(_appLink);
            }
            catch { }
        }

        /// <summary>
        /// Contains no await; it only triggers the same refresh that EventChanged triggers.
        /// </summary>
        async void LoadData()
        {
            EventChangedListner();
        }

        private void EventChangedListner()
        {
            // EventUpdated touches the UI, so it is posted to the main thread whichever thread
            // raised the event.
            Device.BeginInvokeOnMainThread(EventUpdated);
        }


        public override void OnBack(object sender, EventArgs e)
        {
            // Setting IsPresented to false and then true reopens the master menu instead of
            // navigating back.
            if (_md != null)
            {
                _md.IsPresented = false;
                _md.IsPresented = true;
            }

        }



        async void OnTeams(object sender, EventArgs e)
        {
            try
            {
                // Clears the page's Parent before Nav.Get is called again for the push. Any
                // failure is shown as an error notification with the localized title.
                Nav.Get(typeof(UserListTeams)).Parent = null;

                await Navigation.PushAsync(Nav.Get(typeof(UserListTeams)));
            }
            catch (Exception ex) { NotificationCenter.ShowMessage(ReX.Get("ErrorTitle"), ex.Message, NotificationCenter.Info.Type.Error); }
        }


        async void OnSchedule(object sender, EventArgs e)
        {
            try
            {
                Nav.Get(typeof(UserListMatch)).Parent = null;

                await Navigation.PushAsync(Nav.Get(typeof(UserListMatch)));
            }
            catch (Exception ex) { NotificationCenter.ShowMessage(ReX.Get("ErrorTitle"), ex.Message, NotificationCenter.Info.Type.Error); }
        }

        async void OnResults(object sender, EventArgs e)
        {
            try
            {
                Nav.Get(typeof(UserListResults)).Parent = null;

                await Navigation.PushAsync(Nav.Get(typeof(UserListResults)));
            }
            catch (Exception ex) { NotificationCenter.ShowMessage(ReX.Get("ErrorTitle"), ex.Message, NotificationCenter.Info.Type.Error); }
        }

        private void EventUpdated()
        {
            EventTile.Heading = Model.Handler.Current.Event.Name;
            // A single-day event shows one dd-MMM-yy date; a longer event shows "start - end" in
            // the same format.
            if (Model.Handler.Current.Event.EndDate.Date == Model.Handler.Current.Event.StartDate.Date)
                EventTile.PreHeading = Model.Handler.Current.Event.StartDate.Date.ToString("dd-MMM-yy");
            else
            EventTile.PreHeading = Model.Handler.Current.Event.StartDate.Date.ToString("dd-MMM-yy") + " - " + Model.Handler.Current.Event.EndDate.Date.ToString("dd-MMM-yy");

            // Cleared first, so the tile shows nothing when the team or tournament is missing.
            TeamTile.SubHeading = "";
            if (Model.Handler.Current.Team != null && Model.Handler.Current.Tournament != null)
            {
                FormattedString formattedString = new FormattedString();
                formattedString.Spans.Add(new Span { Text = Model.Handler.Current.Team.Name, FontSize = 12, FontAttributes = FontAttributes.Bold });
                formattedString.Spans.Add(new Span { Text = ", " + Model.Handler.Current.Team.__TournamentName, FontSize = 12, ForegroundColor = Color.FromRgba(256, 256, 256, 230) });
                TeamTile.SubHeadingFormatted = formattedString;
            }

            ScheduleTile.SubHeading = "";
            if (Model.Handler.Current.Team != null && Model.Handler.Current.Tournament != null)
            {
                // Matches are scanned in list order. The break keeps the first planned match
                // involving the team, and the tile stays empty if there is none.
                foreach (iLMatch match in Model.Handler.Current.Event.Matches)
                {
                    if (match._TeamHomeId.Contains(Model.Handler.Current.Team._id) || match._TeamAwayId.Contains(Model.Handler.Current.Team._id))
                        if (match.State == "PLAN")
                        {
                            FormattedString formattedString = new FormattedString();
                            formattedString.Spans.Add(new Span { Text = match.TeamHomeName + Configuration.MATCH_SEPERATOR + match.TeamAwayName, FontSize = 12, FontAttributes = FontAttributes.Bold });
                            formattedString.Spans.Add(new Span { Text = "\r\n" + match.__HumanStartDateTime + Configuration.SEPERATOR + match.__FieldNameFromId, FontSize = 12, ForegroundColor = Color.FromRgba(256, 256, 256, 230) });
                            ScheduleTile.SubHeadingFormatted = formattedString;
                            break;
                        }
                }
            }

            ResultsTile.SubHeading = "";
            if (Model.Handler.Current.Team != null && Model.Handler.Current.Tournament != null)
            {
                foreach (iLMatch match in Model.Handler.Current.Event.Matches)
                {
                    // This loop has no break, so the last DONE or LIVE match in list order is the
                    // one shown. A live match gets a "LIVE " prefix span.
                    if (match._TeamHomeId == Model.Handler.Current.Team._id || match._TeamAwayId == Model.Handler.Current.Team._id)
                        if (match.State == "DONE" || match.State == "LIVE")
                        {
                            FormattedString formattedString = new FormattedString();
                            if (match.State == "LIVE")
                                formattedString.Spans.Add(new Span { Text = "LIVE ", FontSize = 12, FontAttributes = FontAttributes.Bold, ForegroundColor = Color.FromRgba(256, 256, 256, 230) });

                            formattedString.Spans.Add(new Span { Text = match.TeamHomeName + " ", FontSize = 12, FontAttributes = FontAttributes.Bold});
                            // Both scores sit in shaded spans between the two team names.
                            formattedString.Spans.Add(new Span { Text = " " + match.ScoreHome.ToString() + " ", FontSize = 12,
                                                                            BackgroundColor= Color.FromRgba(0, 0, 0, 50),
                                                                            FontAttributes = FontAttributes.Bold});
                            formattedString.Spans.Add(new Span { Text = Configuration.MATCH_SEPERATOR, FontSize = 12 });
                            formattedString.Spans.Add(new Span
                            {
                                Text = " " + match.ScoreAway.ToString() + " ",
                                FontSize = 12,
                                BackgroundColor = Color.FromRgba(0, 0, 0, 50),
                                FontAttributes = FontAttributes.Bold
                            });
                            formattedString.Spans.Add(new Span { Text = " " + match.TeamAwayName, FontSize = 12, FontAttributes = FontAttributes.Bold });
                            ResultsTile.SubHeadingFormatted = formattedString;
                        }
                }
            }
            // Runs on every refresh, after the tiles are filled.
            NotifyNewResult();
        }

        void NotifyNewResult()
        {
            // Announces only a result whose server time is newer than the stored
            // LatestResultDateTime. Storing that time before showing the message stops the same
            // result from being announced on later refreshes.
            iLResult res = Model.Handler.Current.Event.GetLatestResultForTeam(Model.Handler.Current.Team);
            if ( res != null && Model.Handler.Current.LatestResultDateTime < res.ServerCreatedTime)
            {
                Model.Handler.Current.LatestResultDateTime = res.ServerCreatedTime;
                NotificationCenter.ShowMessage("New Result", res.ScoreHome.ToString() + ":" + res.ScoreAway.ToString() + " " + res.Comment, 
                                                                            NotificationCenter.Info.Type.Info, res);
            }
        }
	}
}
