/*
 * Covers app start: start without a saved event, the server's startup message, a server that
 * cannot be reached, the event list and its search, the event home, and app links. Each test sets
 * up the server through Fixture or the local Event helper before calling Phone.Start. The event
 * list groups events by their start and end times relative to now, so the helper places each event
 * a number of hours away from the current time. A later Phone.Start in the same test reopens the
 * event opened before it.
 */
using System;
using System.Linq;
using DataApi;
using InstantApp.Views;
using InstantClientLogic.Model;
using Xamarin.Forms;
using Xunit;

namespace InstantApp.Tests
{
    public class StartTests : AppTest
    {
        // J1 start

        [Fact]
        public void WithoutSavedEventStartOpensListEvent()
        {
            // Nothing is seeded, so there is no event to reopen and the list appears.
            Phone.Start();

            Assert.True(Phone.WaitFor("== ListEvent"), Phone.Screen);
            Assert.IsType<ListEvent>(Phone.Page);
            Phone.Tap("add.png");
            Assert.IsType<AdminEditEvent>(Phone.Page);
        }

        [Theory]
        [InlineData("false")]
        [InlineData("true")]
        public void StartShowsTheStartupMessageAndOkGoesOnWhenNotBlocking(string blocking)
        {
            Server.StartupMessage = new StartupMsg { Title = "Hello", Body = "Fields are wet", Blocking = blocking };
            Phone.Start();

            Assert.Contains("Fields are wet", Phone.Screen);
            // The OK button is visible only when the message is not blocking, and only then does
            // OK lead on to the list.
            Assert.Equal(blocking == "false", Phone.Find<Button>("btnOK").IsVisible);
            if (blocking == "false")
            {
                Phone.Tap("OK");
                Assert.True(Phone.WaitFor("== ListEvent"), Phone.Screen);
            }
        }

        [Fact]
        public void WithTheServerDownWelcomeShowsItsErrorAndOkRetries()
        {
            Server.Stop();
            Phone.Start();
            Assert.Contains("Cannot reach the instanLIGA data servers", Phone.Screen);

            // The new server listens on the same URL the phone already uses, so tapping OK retries
            // against it.
            Server = DataServer.Start(Phone.ApiUrl);
            Phone.Tap("OK");

            Assert.True(Phone.WaitFor("== ListEvent"), Phone.Screen);
            Assert.False(Phone.Find<ActivityIndicator>("ActivitySpinner").IsVisible);
        }

        // J2 find and open an event

        [Fact]
        public void ListEventGroupsFiltersOpensAndRemembersEvents()
        {
            // Events are two hours long. Starting one hour ago makes Summer Cup current, 240 hours
            // ahead makes it coming, and 240 hours ago makes it past.
            var active = Event("Summer Cup", -1);
            Event("Winter Games", 240);
            var done = Event("Spring Fest", -240);
            Phone.Start();
            Assert.True(Phone.WaitFor("Spring Fest"), Phone.Screen);
            Assert.Matches("(?s)-- Events at.*Summer Cup.*-- Comming events.*Winter Games.*-- Past events.*Spring Fest", Phone.Screen);

            // The search ignores case, so "WINTER" leaves only Winter Games, and clearing it
            // brings the full list back.
            Phone.Type("searchBox", "WINTER");
            Assert.DoesNotContain("Summer Cup", Phone.Screen);
            Phone.Type("searchBox", "");
            Phone.TapRow(0);
            Assert.Contains("Label lblHeading \"Summer Cup\"", Phone.Screen);

            // Restarting reopens the event opened last, and the list now heads it under Active
            // events.
            Phone.Start();
            Assert.True(Phone.WaitFor("Label lblHeading \"Summer Cup\""), Phone.Screen);
            Phone.Tap("imgLeft");
            Phone.Tap("Find Event..");
            Assert.Matches("(?s)-- Active events.*Summer Cup.*-- Events at", Phone.Screen);
            // Typing the remembered past event's id in lower case opens that event directly.
            Phone.Type("searchBox", done.ToLower());
            Assert.Contains("Label lblHeading \"Spring Fest\"", Phone.Screen);
        }

        // J3 event home

        [Fact]
        public void EventHomeShowsTheTilesAndTheMenu()
        {
            Fixture.LiveEvent(Server);
            // Bees' first planned match is moved to the end: the tile shows the one that now comes first
            var moved = Handler.Current.Event.Matches.First(m => m.TeamHomeName == "Dogs" && m.TeamAwayName == "Bees");
            moved.StartTime = moved.StartTime.AddHours(3);
            Handler.Current.UpdateMatch(moved).Wait();
            var id = Open()._id;
            Phone.Tap("Teams");
            Phone.TapRow(1);
            Phone.Back();
            // The tiles show the event, the followed team with its tournament, the team's next
            // match with its field, and its latest result.
            Assert.Matches("(?s)\"Summer Cup\".*\"Bees, League\".*\"Ants : Bees.*Field 1\".*\"Bees  1  :  1  Cats\"", Phone.Screen);

            Phone.Tap("imgLeft");
            Assert.Matches("(?s)Find Event.*Share.*Create Event.*Statistics.*Unlock Reporting.*Administrator Menu.*Id: " + id, Phone.Screen);
        }

        // J12 app link

        [Fact]
        public void AppLinkOpensTheEventHomeAndAnUnknownIdListEvent()
        {
            var id = Event("Summer Cup", -1);
            Phone.Start();
            Phone.OpenLink("https://dorvitor.example/event/" + id);
            Assert.Contains("Label lblHeading \"Summer Cup\"", Phone.Screen);
            Phone.Tap("imgLeft");
            Phone.Tap("Find Event..");
            Assert.DoesNotContain("Crash", Phone.Screen);

            // An id the server does not know lands on the event list, and Back returns to the
            // event that was open without a crash.
            Phone.OpenLink("https://dorvitor.example/event/iL-0000000");
            Assert.IsType<ListEvent>(Phone.Page);
            Phone.Back();
            Assert.Contains("Label lblHeading \"Summer Cup\"", Phone.Screen);
            Assert.DoesNotContain("Crash", Phone.Screen);
        }

        /// <summary>
        /// An event of two hours starting hours from now; returns its id.
        /// </summary>
        private string Event(string name, int hours)
        {
            Fixture.NewEvent(Server, name);
            var e = Handler.Current.Event;
            // StartDate is relative to now, so a negative hours value gives an event that has
            // already begun or ended.
            e.StartDate = DateTime.Now.AddHours(hours);
            e.EndDate = e.StartDate.AddHours(2);
            Handler.Current.UpdateEvent(e).Wait();
            return e._id;
        }
    }
}
