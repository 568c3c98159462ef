/*
 * Plays a guest's phone against a live event while results arrive from elsewhere. Post imitates
 * another reporter by sending a result straight to the server over HTTP. The phone then sees it
 * through a list refresh or the periodic reload. InOrder checks that texts appear in sequence in
 * the screen dump. The field _event holds the event the phone opened, so Post indexes the same
 * match list the screens show.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using InstantApp.Views.Controls;
using InstantClientLogic;
using InstantClientLogic.Model;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace InstantApp.Tests
{
    /// <summary>
    /// A guest's jobs on a live event: standings, schedule, results and the new-result notification.
    /// </summary>
    public class GuestTests : AppTest
    {
        /// <summary>
        /// This stays null until Open runs. Posts made before that use Handler.Current.Event.
        /// </summary>
        private iLEvent _event;

        [Fact]
        public void StandingsFollowToggleSwitchAndRefresh()
        {
            Fixture.LiveEvent(Server);
            // Hens beat Eels in the first semi final: Eels is third, the others are still in the cup
            Post(2, 1, 2, "DONE", "");
            _event = Open();
            Phone.Tap("Teams");
            Assert.Contains("Matches Diff Points", Phone.Screen);
            InOrder("Ants", "Bees", "Dogs");

            // Tapping the top team shows the pin image. Tapping it again later removes it.
            Phone.TapRow(0);
            Assert.Contains("pin_s.png", Phone.Screen);
            Phone.Tap("Diff");
            Assert.Contains("\"2 - 1\"", Phone.Screen);
            Phone.Back();
            Assert.Contains("Ants, League", Phone.Screen);
            Assert.Contains("Ants : Cats", Phone.Screen);

            Phone.Tap("Teams");
            Phone.TapRow(0);
            Assert.DoesNotContain("pin_s.png", Phone.Screen);
            Post(4, 0, 3, "DONE", "");
            // Pull to refresh runs the list's refresh command, and Settle lets the reload finish
            // before the order is read.
            Phone.Find<ListView>("theList").BeginRefresh();
            Phone.Settle();
            // Cats won match 4 by 0:3 and now leads the standings.
            InOrder("Cats", "Ants", "Bees", "Dogs");

            Phone.Tap("League");
            Phone.Tap("Cup");
            Assert.Contains("Stage", Phone.Screen);
            // The Cup standings show a "Stage" column and the teams in cup order.
            InOrder("Fish", "Gnus", "Hens", "Eels", "\"3\"");
        }

        [Fact]
        public void ScheduleByTournamentAndField()
        {
            Fixture.LiveEvent(Server);
            // Field 3 gets no matches, so its schedule ends with the empty-schedule text.
            Handler.Current.CreateField(new iLField { Name = "Field 3" }).Wait();
            _event = Open();
            Phone.Tap("Teams");
            // Pins the top team, so its matches show the pin in the schedule.
            Phone.TapRow(0);
            Phone.Back();
            Phone.Tap("Schedule");
            var screen = Phone.Screen;
            Assert.DoesNotContain("Round 1", screen);
            Assert.Contains("pin_s.png", screen);
            InOrder("09:15", "Field 1", "Round 2 Match 1", "Ants", "Cats", "Round 3");

            Phone.Tap("League");
            Phone.Tap("Cup");
            InOrder("Final", "Winner Semi final 1", "Winner Semi final 2");
            Phone.Tap("Cup");
            Phone.Tap("Field 2");
            screen = Phone.Screen;
            Assert.DoesNotContain("Match 1", screen);
            InOrder("Semi final 2", "Round 2 Match 2", "Round 3 Match 2");
            // the field filter keeps the chosen tournament: the standings show the cup
            Phone.Back();
            Phone.Tap("Teams");
            Assert.Contains("Stage", Phone.Screen);
            Phone.Back();
            Phone.Tap("Schedule");
            Phone.Tap("Field 2");
            Phone.Tap("League");
            // With Field 2 chosen, choosing League again shows League's matches.
            InOrder("\"League\"", "Round 2 Match 1");
            Phone.Tap("League");
            Phone.Tap("Field 3");
            Assert.Contains("No matches exist in schedule", Phone.Screen);
        }

        [Fact]
        public void ResultsNewestFirst()
        {
            Fixture.LiveEvent(Server);
            Post(4, 1, 0, "LIVE", "");
            _event = Open();
            Phone.Tap("Results");

            Assert.DoesNotContain("Round 3", Phone.Screen);
            // The LIVE result just posted for Round 2 is listed before the older Round 1 results.
            // Round 3 has none.
            InOrder("Round 2 Match 1", "Ants", "\"1\"", "\"0\"", "Cats", "Round 1 Match 1", "\"2\"", "\"1\"", "Round 1 Match 2");
        }

        [Fact]
        public void NewResultOfAnotherReporterIsNotifiedOnce()
        {
            var reload = Configuration.RELOAD_TIME;
            // A short reload interval lets the phone poll for the new result within the waits
            // below. The static value is restored in finally so later tests get the old interval
            // back.
            Configuration.RELOAD_TIME = 300;
            try
            {
                Fixture.LiveEvent(Server);
                _event = Open();
                Phone.Tap("Teams");
                Phone.TapRow(0);
                Phone.Back();
                Assert.Contains("\"2:1 \"", Phone.Screen);
                // Waits until any earlier notification has hidden, so the next "New Result" can
                // only come from the post below.
                Assert.True(Gone("New Result"));

                Post(4, 1, 0, "LIVE", "Header");
                Assert.True(Phone.WaitFor("\"1:0 Header\"", 3000), Phone.Screen);
                Assert.Contains("New Result", Phone.Screen);
                Assert.Contains("LIVE Ants  1  :  0  Cats", Phone.Screen);
                Phone.Tap("New Result");
                Assert.False(Phone.Find<NotificationView>("NotificationControl").IsVisible);
                Assert.True(Gone("New Result"));
                // No second notification appears within 1.5 s, so the same result is notified
                // once.
                Assert.False(Phone.WaitFor("New Result", 1500));
            }
            finally
            {
                Configuration.RELOAD_TIME = reload;
            }
        }

        /// <summary>
        /// Another reporter's phone posts a result of the event's n-th match.
        /// </summary>
        private void Post(int match, int home, int away, string state, string comment)
        {
            var e = _event ?? Handler.Current.Event;
            var m = e.Matches[match];
            var r = new iLResult { _MatchId = m._id, _GroupId = m._GroupId, ScoreHome = home, ScoreAway = away, Status = state, Comment = comment, ReportedBy = "Ann", ReportedAt = DateTime.Now };
            var client = new HttpClient();
            // Basic credentials are the event id, the reporter name and the event's results PIN,
            // joined by colons and Base64-encoded from UTF-8.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(e._id + ":Ann:" + e.PinResults)));
            // Result blocks until the reply arrives. EnsureSuccessStatusCode throws on any
            // non-success status, so a refused post fails the test here.
            client.PostAsync(Server.Url + e._id + "/e/result/", new StringContent(JsonConvert.SerializeObject(r), Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Asserts that each text appears at or after the position of the one before it, using an
        /// ordinal, case-sensitive search. A missing text fails with the whole screen dump.
        /// </summary>
        private void InOrder(params string[] texts)
        {
            var screen = Phone.Screen;
            var at = 0;
            foreach (var t in texts)
            {
                // The search starts at the previous match, not after it, so two texts may match at
                // the same position.
                at = screen.IndexOf(t, at, StringComparison.Ordinal);
                Assert.True(at >= 0, t + " not in order on\n" + screen);
            }
        }
    }
}
