/*
 * Runs Handler and PINHandler calls against an in-process DataServer, one server per test and
 * stopped in Dispose. Each test starts from a new PLAN event created by Fixture.NewEvent, which
 * also stores the mailed admin PIN and the reporting PIN. The tests then add fields, tournaments
 * and teams, switch the event to LIVE to report, and check the matches, standings and statistics
 * computed from those reports. Handler.Current is shared by all tests, so its selection is cleared
 * in the constructor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DataApi;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using InstantClientLogic.Services;
using Xunit;

namespace InstantApp.Tests
{
    /// <summary>
    /// Handler's calls against the data server stand-in, started in-process per test.
    /// </summary>
    public class DataApiTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port for each test's server.
        /// </summary>
        private DataServer server = DataServer.Start("http://127.0.0.1:0");
        private Handler h = Handler.Current;

        public DataApiTests()
        {
            Fixture.NewEvent(server);
            // The team, tournament and field selection would otherwise carry over from an earlier
            // test through the shared Handler.
            h.Team = null;
            h.Tournament = null;
            h.Field = null;
        }

        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// Sets the event's status and saves it. Results are only accepted while LIVE, and going
        /// back to PLAN clears them.
        /// </summary>
        private async Task Status(string status)
        {
            h.Event.Status = status;
            await h.UpdateEvent(h.Event);
        }

        [Fact]
        public async Task AdminLoginNeedsTheMailedPinAndReporterTheReportingPin()
        {
            var e = h.Event;
            Assert.Matches("^iL-[0-9a-z]{7}$", e._id);
            // The admin PIN is not in the event the client receives; it only reaches the
            // organiser's address by mail.
            Assert.True(string.IsNullOrEmpty(e.PinAdmin));
            Assert.Equal("org@example.com", server.Outbox.Last().To);
            Assert.True(PINHandler.UnlockAdmin());
            Assert.True(PINHandler.IsReportingUnlocked);

            // With a wrong stored admin PIN, unlocking fails and the server refuses admin calls
            // such as CreateField.
            PINHandler.StoreAdminPIN(iLEvent.Encrypt("12345"));
            Assert.False(PINHandler.UnlockAdmin());
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => h.CreateField(new iLField { Name = "Field 1" }));
            PINHandler.StoreReportingPIN(iLEvent.Encrypt("12345"));
            Assert.False(PINHandler.IsReportingUnlocked);
        }

        [Fact]
        public async Task RoundRobinScheduleResultsAndStandings()
        {
            var e = h.Event;
            await h.CreateField(new iLField { Name = "Field 1" });
            var f2 = new iLField { Name = "Field 2" };
            await h.CreateField(f2);
            var t = new iLTournament { Name = "League", _FieldIds = h.Event.Fields[0]._id + ";" + f2._id };
            await Fixture.AddTournament(t, "Ants", "Bees", "Cats", "Dogs");

            var ms = h.Event.Matches;
            // Four teams in a round robin give 4·3/2 = 6 matches.
            Assert.Equal(6, ms.Count);
            Assert.Equal("Round 1 Match 2", ms[1].DisplayName);
            Assert.Equal("Field 2", ms[1].__FieldNameFromId);
            // Matches 0 and 1 share the first slot on the two fields, so match 2 starts one
            // 15-minute slot after the event start.
            Assert.Equal(e.StartDate.AddMinutes(15), ms[2].StartTime);
            // Reporting is refused while the event is still in PLAN.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Fixture.Report(0, 2, 1, "DONE"));

            await Status("LIVE");
            await Fixture.Report(0, 2, 1, "DONE");
            var m = h.Event.Matches[0];
            Assert.Equal("DONE", m.State);
            Assert.Equal(2, m.ScoreHome);
            Assert.Single(h.Event.Results);
            var home = h.Event.GetTeamWithId(m._TeamHomeId);
            // A 2:1 win gives the home team 3 points, goal difference 2−1 = 1 and one match
            // played.
            Assert.Equal(new[] { 3, 1, 1 }, new[] { home.Points, home.GoalDiff, home.MatchesPlayed });

            await Status("PLAN");
            Assert.Empty(h.Event.Results);
            Assert.Equal(0, h.Event.GetTeamWithId(home._id).Points);
            // Deleting the tournament also removes its matches and teams.
            await h.DeleteTournment(h.Event.Tournaments[0]);
            Assert.Empty(h.Event.Matches);
            Assert.Empty(h.Event.Teams);
        }

        [Fact]
        public async Task CupWinnersMoveOnToTheFinal()
        {
            await Fixture.AddTournament(new iLTournament { Name = "Cup", _TypeId = "CUP", Cup_PlayBronzeMatch = true }, "Ants", "Bees", "Cats", "Dogs");
            var ms = h.Event.Matches;
            // With a bronze match, the order is the two semis, then the bronze match, then the
            // final. The later matches start with placeholder team names.
            Assert.Equal(new[] { "Semi final 1", "Semi final 2", "Bronze match", "Final" }, ms.Select(x => x.DisplayName));
            Assert.Equal("Winner Semi final 1", ms[3].TeamHomeName);
            Assert.Equal("Looser Semi final 2", ms[2].TeamAwayName);
            Assert.True(ms[0].__CanChangeState);
            Assert.False(ms[3].__CanChangeState);

            await Status("LIVE");
            // A cup match cannot finish as a draw.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Fixture.Report(0, 1, 1, "DONE"));
            await Fixture.Report(0, 1, 0, "DONE");
            await Fixture.Report(1, 0, 2, "DONE");
            // Semi 1 at 1:0 sends its home team, Ants, to the final; semi 2 at 0:2 sends its away
            // team, Cats. The final can then change state and shows in Ants' matches.
            Assert.Equal("Ants", h.Event.Matches[3].TeamHomeName);
            Assert.Equal("Cats", h.Event.Matches[3].TeamAwayName);
            Assert.True(h.Event.Matches[3].__CanChangeState);
            Assert.Contains(h.Event.Matches[3], h.Event.Teams.Find(x => x.Name == "Ants").__Matches);
            await Fixture.Report(2, 2, 1, "DONE");
            await Fixture.Report(3, 3, 0, "DONE");
            // The final at 3:0 makes Ants 1 and Cats 2, and the bronze match at 2:1 ranks the two
            // semi losers 3 and 4. The values are listed in the order of Event.Teams.
            Assert.Equal(new[] { "1", "4", "2", "3" }, h.Event.Teams.Select(x => x.__Cup_Result));
        }

        [Fact]
        public async Task GroupWinnerFillsThePlayoffPlaceholder()
        {
            // Two teams per group make groups of one match each, so match 2 is the playoff final,
            // fed by the group winners.
            await Fixture.AddTournament(new iLTournament { Name = "CL", _TypeId = "CL", CL_MaxTeamsPerGroup = 2, CL_AFinalsCount = 1 }, "Ants", "Bees", "Cats", "Dogs");
            var final = h.Event.Matches[2];
            Assert.Equal("Group A Round 1 Match 1", h.Event.Matches[0].DisplayName);
            Assert.Equal("Playoffs Final", final.DisplayName);
            Assert.Equal("1. Group A", final.TeamHomeName);

            await Status("LIVE");
            // The away side wins group A's match 0:2, so Cats replace the "1. Group A" placeholder
            // in the final.
            await Fixture.Report(0, 0, 2, "DONE");
            var placeholder = h.Event.GetTeamWithId(h.Event.Matches[2]._TeamHomeId);
            Assert.Equal("Cats", placeholder.__DisplayName);
            Assert.Equal("Cats", h.Event.Matches[2].TeamHomeName);
            // The final is still refused, because only group A has a result.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Fixture.Report(2, 1, 0, "DONE"));
        }

        [Fact]
        public async Task ReloadKeepsTheSelectionAndStatisticsCountRequests()
        {
            var e = h.Event;
            await h.CreateField(new iLField { Name = "Field 1" });
            h.Field = h.Event.Fields[0];
            var before = h.Event;
            // A "web" request through EventServices adds to the web count read back below.
            await EventServices.GetEvent(e._id, null, "web");
            await h.ReLoad();
            h.GetEvent(e._id);
            Assert.NotSame(before, h.Event);
            // ReLoad replaces the event object, but the selected field is re-pointed to the
            // matching field of the new event.
            Assert.Same(h.Event.Fields[0], h.Field);

            var s = h.GetStat(e._id, null);
            Assert.Equal(new[] { 2, 1, 2, 0 }, new[] { s.App, s.Web, s.Admin, s.Result });
            Assert.Equal(14, s.AppH.Count);
            // The per-bucket app counts add up to the app total of 2.
            Assert.Equal(2, s.AppH.Sum());
        }
    }
}
