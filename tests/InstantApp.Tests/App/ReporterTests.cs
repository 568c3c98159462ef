/*
 * Drives the phone through a live event's reporter journeys: unlocking reporting, saving a result,
 * refusing changes, sharing, statistics and dev info. Most tests seed the event with
 * Fixture.LiveEvent, open it with AppTest.Open, then tap controls by name or text and match
 * Phone.Screen, a text dump of the visible controls. The reporter login always goes through the
 * side menu. So Login only works from a page that shows imgLeft. Reporting state set by one step,
 * such as unlocking or locking, carries into the pages opened after it.
 */
using System;
using InstantApp.Views;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace InstantApp.Tests
{
    public class ReporterTests : AppTest
    {
        /// <summary>
        /// Event returned by Open in OpenLiveEvent; tests read its _id and __ReportingPIN to log in
        /// and to match screen text.
        /// </summary>
        private iLEvent _event;

        /// <summary>
        /// Seeds the live event (in PLAN when plan) and opens it on the phone by its id.
        /// </summary>
        private void OpenLiveEvent(bool plan = false)
        {
            Fixture.LiveEvent(Server);
            if (plan)
            {
                // Status is set on Handler.Current's event after seeding, so the event's matches
                // and results already exist before it moves to PLAN.
                Handler.Current.Event.Status = "PLAN";
                Handler.Current.UpdateEvent(Handler.Current.Event).Wait();
            }
            _event = Open();
        }

        private void Login(string name, string pin)
        {
            Phone.Tap("imgLeft");
            Phone.Tap("Unlock Reporting");
            Phone.Type("txtName", name);
            Phone.Type("txtPin", pin);
            Phone.Tap("btnOK");
        }

        // J7 reporter unlock/lock
        [Fact]
        public void NameAndReportingPinUnlockAndLockReportingLocksAgain()
        {
            OpenLiveEvent();
            // An empty name and a wrong PIN keep the login page open and colour both entries pink.
            Login("", "1");
            Assert.IsType<ResultLogin>(Phone.Page);
            Assert.Equal(Color.Pink, Phone.Find<Entry>("txtName").BackgroundColor);
            Assert.Equal(Color.Pink, Phone.Find<Entry>("txtPin").BackgroundColor);

            Phone.Type("txtName", "Rep");
            Phone.Type("txtPin", _event.__ReportingPIN);
            Phone.Tap("btnOK");
            Phone.Tap("imgLeft");
            Assert.Contains("Lock Reporting", Phone.Screen);
            Phone.Back();
            Phone.Tap("Schedule");
            // The pencil icon on the schedule appears only while reporting is unlocked, and it is
            // gone again after Lock Reporting below.
            Assert.Contains("pencil_b.png", Phone.Screen);

            Phone.Back();
            Phone.Tap("imgLeft");
            Phone.Tap("Lock Reporting");
            Phone.Tap("Schedule");
            Assert.DoesNotContain("pencil_b.png", Phone.Screen);
            Phone.TapRow(0);
            // With reporting locked, the match page shows only its view controls, not the edit
            // ones.
            Assert.Contains("stackViewControls", Phone.Screen);
            Assert.DoesNotContain("stackEditControls", Phone.Screen);
        }

        // J8 report a result
        [Fact]
        public void SavedResultShowsInHistoryResultsAndStandings()
        {
            OpenLiveEvent();
            Login("Rep", _event.__ReportingPIN);
            Phone.Tap("Schedule");
            Phone.TapRow(0);
            Assert.Contains("Ants", Phone.Screen);
            Phone.Tap("homeUp");
            Phone.Tap("homeUp");
            // The score is built with the buttons and by typing, then checked in the history row
            // below as 1 : 2.
            Phone.Tap("homeDown");
            Phone.Type("entryAway", "2");
            Assert.Equal(1.0, Phone.Find<Slider>("theSlider").Value);
            Phone.Tap("Done");
            // Tapping Done fills the comment with a default text, which the next step replaces.
            Assert.Equal("match is over", Phone.Find<Entry>("txtComment").Text);
            Phone.Type("txtComment", "Close game");
            Phone.Tap("btnSaveAction");

            Assert.True(Phone.WaitFor("Close game"), Phone.Screen);
            // The new history row lists home score, away score, comment and the reporter name
            // given at login.
            Assert.Matches("Label \"1\"\\s+Label \":\"\\s+Label \"2\"\\s+Label \"Close game\"\\s+Label \"Rep\"", Phone.Screen);
            Phone.Back();
            Phone.Back();
            Phone.Tap("Results");
            Assert.Matches("\"Ants\"\\s+Label \"1\"\\s+Label \":\"\\s+Label \"2\"\\s+Label \"Cats\"", Phone.Screen);
            Phone.Back();
            Phone.Tap("Teams");
            // After the saved result, the Cats standings row shows two matches.
            Assert.Matches("\"Cats\"\\s+Label lblMatches \"2\"\\s+Label \"1\"\\s+Label \"4\"", Phone.Screen);
        }

        [Fact]
        public void HistoryShowsTheDayOfAnEarlierResult()
        {
            Fixture.LiveEvent(Server);
            var yesterday = DateTime.Now.AddDays(-1);
            // The result is dated yesterday, so the history must show its own day rather than
            // today's. For example, Now minus one day gives a different "ddd dd-MMM" part.
            Fixture.Report(4, 1, 0, "LIVE", "", yesterday).Wait();
            Open();
            Phone.Tap("Schedule");
            Phone.TapRow(0);

            Assert.Contains("\"" + yesterday.ToString("ddd dd-MMM HH:mm") + "\"", Phone.Screen);
        }

        [Fact]
        public void ResultOfAnEventInPlanIsRefused()
        {
            OpenLiveEvent(true);
            Login("Rep", _event.__ReportingPIN);
            // the next notification shows once this one is gone
            Gone(ReX.Get("ReportingEnabledTitle"));
            Phone.Tap("Schedule");
            Phone.TapRow(0);
            Phone.Tap("homeUp");
            // In PLAN the save is refused with a warning even though reporting is unlocked.
            Phone.Tap("btnSaveAction");

            Assert.True(Phone.WaitFor(ReX.Get("CannotBeChangedNowWrn")), Phone.Screen);
        }

        [Fact]
        public void CupFinalWithoutItsTeamsCannotChangeState()
        {
            OpenLiveEvent();
            Login("Rep", _event.__ReportingPIN);
            Phone.Tap("Schedule");
            Phone.Tap("League");
            Phone.Tap("Cup");
            // This is the cup final, whose home team is still the placeholder "Winner Semi final
            // 1", so the state change to Live is refused.
            Phone.Tap("Winner Semi final 1");
            Phone.Tap("Live");
            Assert.Contains(ReX.Get("CannotChangeStateWrn"), Phone.Screen);
            Phone.Answer("Ok");
            Phone.Tap("homeUp");
            // After the warning the home score still stays at "0" when homeUp is tapped, so the
            // final remains uneditable.
            Assert.Equal("0", Phone.Find<Entry>("entryHome").Text);
        }

        // J9 share
        [Fact]
        public void ShareHandsTheEventToTheDevice()
        {
            OpenLiveEvent();
            Phone.Tap("imgLeft");
            Phone.Tap("Share..");

            Assert.Contains("Shared: Summer Cup", Phone.Screen);
            // The shared text is the FollowHelp template filled with the event name and id.
            Assert.Contains(string.Format(ReX.Get("FollowHelp"), "Summer Cup", _event._id), DeviceHost.Shared[0]);
        }

        // J10 statistics
        [Fact]
        public void StatisticsCountTheEventAndTheServersHits()
        {
            OpenLiveEvent();
            Phone.Tap("imgLeft");
            Phone.Tap("Statistics");

            // Worked counts from Fixture.LiveEvent: 2 fields, 4+4 teams, 2 reported matches, 6
            // league matches plus 3 cup matches = 9. Goals are 2+1+1+1 = 5, and 5/2 = 2.5 per
            // played match. The counts also show one app hit, no web hits and 2 results.
            Assert.Matches("xFields\\s+Label num \"2\"[\\s\\S]*xTeams\\s+Label num \"8\"[\\s\\S]*xPlayed\\s+Label num \"2\"[\\s\\S]*xMatches\\s+Label num \"9\"" +
                "[\\s\\S]*xGoals\\s+Label num \"5\"[\\s\\S]*xGoalsAvg\\s+Label num \"2.5\"[\\s\\S]*Drift[\\s\\S]*xApp\\s+Label num \"1\"" +
                "[\\s\\S]*xWeb\\s+Label num \"0\"[\\s\\S]*xResults\\s+Label num \"2\"", Phone.Screen);
            var graph = Phone.Find<AbsoluteLayout>("Graph");
            Assert.Equal(28, graph.Children.Count);
            // the phone leaves the app and comes back to the page
            var page = Phone.Page;
            page.SendDisappearing();
            page.SendAppearing();
            // Reappearing must not add the graph's children a second time, and the first child
            // must still have a non-zero height.
            Assert.Equal(28, graph.Children.Count);
            Assert.True(AbsoluteLayout.GetLayoutBounds(graph.Children[0]).Height > 0);
        }

        // J11 dev info
        [Fact]
        public void LogoOpensDevInfo()
        {
            OpenLiveEvent();
            Phone.Tap("Teams");
            // Opening the first team and going back makes that team show in dev info as followed,
            // as "Ants".
            Phone.TapRow(0);
            Phone.Back();
            Phone.Tap("imgLeft");
            Phone.Tap("instantliga.png");

            Assert.IsType<DevInfo>(Phone.Page);
            Assert.Contains("Current Event Name: Summer Cup", Phone.Screen);
            Assert.Contains(" - ID: " + _event._id, Phone.Screen);
            Assert.Contains("Following Name: Ants", Phone.Screen);
            Assert.Contains("SeviceURL: " + Server.Url, Phone.Screen);
            Assert.Contains("IsTesting: False", Phone.Screen);
        }
    }
}
