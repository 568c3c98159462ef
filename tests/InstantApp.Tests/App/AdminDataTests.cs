/*
 * Drives the admin screens of a seeded event through the simulated phone and checks both what the
 * screen dump shows and what the server stores afterwards. Plan builds a PLAN event through the
 * handler's create calls and returns the PIN that Login needs. Each test then taps, types, picks
 * and answers dialogs the way a user would. Before asserting on stored fields, tournaments, teams
 * and matches, a test reads the event again through Saved. Tests that need a running event start
 * from Fixture.LiveEvent instead.
 */
using System;
using System.Threading.Tasks;
using InstantApp.Views;
using InstantClientLogic.Model;
using Xunit;

namespace InstantApp.Tests
{
    public class AdminDataTests : AppTest
    {
        /// <summary>
        /// A PLAN event with two fields and tournaments of three teams each on the first field; returns the admin PIN.
        /// </summary>
        private string Plan(params string[] tournaments)
        {
            // The create calls run on a worker task, and Wait blocks until every one has finished,
            // so the phone later opens a complete event.
            var pin = Fixture.NewEvent(Server);
            var h = Handler.Current;
            Task.Run(async () =>
            {
                await h.CreateField(new iLField { Name = "Field 1", Location = "North" });
                await h.CreateField(new iLField { Name = "Field 2", Location = "South" });
                foreach (var name in tournaments)
                {
                    // Every tournament is placed on the first field only. FieldsCreateEditDelete
                    // checks how a new field is added to this list.
                    var t = new iLTournament { Name = name, _FieldIds = h.Event.Fields[0]._id, StartTime = h.Event.StartDate };
                    await h.CreateTournment(t);
                    // Team names carry the tournament's name as a prefix, for example "LeagueAnts"
                    // or "CupCats", so asserts can tell the tournaments apart.
                    foreach (var team in new[] { "Ants", "Bees", "Cats" })
                        await h.CreateTeam(new iLTeam { Name = name + team, _TournamentId = t._id });
                }
            }).Wait();
            return pin;
        }

        /// <summary>
        /// The event as the server has it now.
        /// </summary>
        private iLEvent Saved()
        {
            // Fetches the event by its id and then reads Handler.Current.Event, so asserts see the
            // stored state rather than the state the screens last held.
            Handler.Current.GetEvent(Handler.Current.Event._id);
            return Handler.Current.Event;
        }

        [Fact]
        public void FieldsCreateEditDelete()
        {
            Login(Plan("League"));
            Phone.Tap("Football fields");
            Phone.Tap("imgRight");
            Phone.Type("Interval time", "7");
            Phone.Tap("Create");
            // The first Create is tapped before any name is typed, and the edit page stays open.
            Assert.IsType<AdminEditField>(Phone.Page);
            Phone.Type("txtName", "Field 3");
            Phone.Tap("Create");

            Assert.Contains("Label \"Field 3\"\n    Label \"South\"", Phone.Screen);
            var e = Saved();
            // Field ids are joined with ';'. The first tournament now lists Field 1 and the new
            // Field 3.
            Assert.Equal(e.Fields[0]._id + ";" + e.Fields[2]._id, e.Tournaments[0]._FieldIds);
            Phone.TapRow(0);
            Phone.Type("txtName", "Field A");
            Phone.Tap("Save");
            // Row 0 was renamed to "Field A". Row 1, "Field 2", is deleted after the confirm
            // dialog, which leaves Field A and Field 3.
            Phone.TapRow(1);
            Phone.Tap("Delete");
            Phone.Answer("Ok");
            Assert.Equal(new[] { "Field A", "Field 3" }, Saved().Fields.ConvertAll(f => f.Name));
        }

        [Fact]
        public void CreatingWhileLiveWarns()
        {
            Login(Fixture.LiveEvent(Server));
            Phone.Tap("Football fields");
            Phone.Tap("imgRight");

            // On a live event, opening a new field first raises the status-change alert. After Ok,
            // the user stays on the field list.
            Assert.Contains("[alert] Attention: You are about to change the event status", Phone.Screen);
            Phone.Answer("Ok");
            Assert.IsType<AdminListFields>(Phone.Page);
        }

        [Fact]
        public void TeamsOfTheSelectedTournament()
        {
            Login(Plan("League", "Cup"));
            Phone.Tap("Teams");
            // The heading opens the tournament choice, and row 1 picks "Cup".
            Phone.Tap("lblHeading");
            Phone.TapRow(1);
            Phone.Tap("imgRight");
            Phone.Type("txtName", "CupDogs");
            Phone.TapRow(0);
            Phone.Tap("btnAdvanced");
            Phone.Type("Seedning", "9");
            Phone.Type("txtName", "CupAardvarks");
            Phone.TapRow(0);
            Phone.Tap("btnAdvanced");
            Phone.Tap("Delete");
            Phone.Answer("Ok");

            // Under the "Cup" heading, rows 0 to 2 must show these three teams in this order.
            Assert.Matches("lblSub \"Cup\"[^[]*\\[0\\]\\s*Label \"CupCats\"[^[]*\\[1\\]\\s*Label \"CupDogs\"[^[]*\\[2\\]\\s*Label \"CupAardvarks\"", Phone.Screen);
            var e = Saved();
            Assert.Equal(9, e.Teams.Find(t => t.Name == "CupAardvarks" && t._TournamentId == e.Tournaments[1]._id).Seedning);
            // Cup ends with three teams, as League does, and the event holds six matches in all.
            Assert.Equal(6, e.Matches.Count);
        }

        [Fact]
        public void TournamentsCreateEditDelete()
        {
            Login(Plan("League"));
            Phone.Tap("Groups");
            Phone.Tap("imgRight");
            Phone.Type("txtName", "Cup");
            Phone.Tap("lblType");
            // Row 1 of the type choice becomes the "CUP" type that is checked below.
            Phone.TapRow(1);
            Phone.Tap("lblFields");
            Phone.TapRow(1);
            Phone.Tap("imgLeft");
            Phone.Pick("txtStartTime", "14:30");
            Phone.Type("Match length", "12");
            Phone.Type("Match interval", "3");
            Phone.Toggle("switchCup_PlayBronzeMatch");
            Phone.Tap("Create");

            Assert.Contains("Label \"Cup\"\n    Label \"Field 1, Field 2\"", Phone.Screen);
            var t = Saved().Tournaments[1];
            // Type, start time, match length, interval and bronze match are all compared as
            // strings in one array.
            Assert.Equal(new[] { "CUP", "14:30", "12", "3", "True" }, new[] { t._TypeId, t.StartTime.ToString("HH:mm"), "" + t.Match_LengthMinutes, "" + t.Match_IntervalLengthMinutes, "" + t.Cup_PlayBronzeMatch });
            Phone.TapRow(1);
            Phone.Type("txtName", "Cup 2");
            Phone.Tap("Save");
            // Row 1 was renamed "Cup 2". Row 0, "League", is deleted, so one tournament remains.
            Phone.TapRow(0);
            Phone.Tap("Delete");
            Phone.Answer("Ok");
            Assert.Equal("Cup 2", Assert.Single(Saved().Tournaments).Name);
        }

        [Fact]
        public void MatchesEditAndDelete()
        {
            Login(Plan("League", "Cup"));
            Phone.Tap("Matches");
            Phone.Tap("lblHeading");
            // Picks "Cup" and opens its third match.
            Phone.TapRow(1);
            Phone.TapRow(2);
            Assert.DoesNotContain("Warning", Phone.Screen);
            var day = DateTime.Today.AddDays(14);
            // The date and time pickers are found by the text they show, so this relies on the
            // match showing today's date and 09:30.
            Phone.Pick(DateTime.Today.ToString("dd-MMM-yyyy"), day.ToString("yyyy-MM-dd"));
            Phone.Pick("09:30", "16:45");
            Phone.Tap("lblFields");
            Phone.TapRow(1);
            Phone.Tap("Save");
            Phone.TapRow(0);
            Phone.Tap("Delete");
            Phone.Answer("Ok");

            // The edited match moves under a day header for the date 14 days ahead, showing its
            // new time and Field 2.
            Assert.Contains("-- " + day.ToString("ddd dd-MMM-yyyy") + "\n    [1]\n      Label \"16:45\"\n      Label \" | \"\n      Label \"Field 2\"", Phone.Screen);
            var e = Saved();
            // Of Cup's three matches, the one at row 0 was deleted.
            Assert.Equal(2, e.Matches.FindAll(m => m._TournamentId == e.Tournaments[1]._id).Count);
        }

        [Fact]
        public void OverviewListsMatchesPerField()
        {
            Login(Fixture.LiveEvent(Server));
            Phone.Tap("Matches");
            Phone.Tap("Overview");
            Assert.Contains("Switch toggleFastMode on\nListView list1\n  [0]\n    Label \"Field 1\"\n    Label \"4 matches\"", Phone.Screen);
            Phone.TapRow(0);
            Assert.Contains("[0]\n    Label \"09:00\"\n    Label \"PLAN\"", Phone.Screen);
            Assert.Contains("[3]\n    Label \"09:30\"", Phone.Screen);
            var e = Handler.Current.Event;
            // Reports the first match on Field 1 that is not yet DONE as DONE with a 1:0 score.
            Task.Run(() => Fixture.Report(e.Matches.FindIndex(m => m._FieldId == e.Fields[0]._id && m.State != "DONE"), 1, 0, "DONE")).Wait();
            Phone.Back();
            // After the report, the per-field count drops from 4 to 3.
            Assert.Contains("Label \"Field 1\"\n    Label \"3 matches\"", Phone.Screen);
            Phone.Tap("Overview");

            // When the overview is opened again, fast mode is off and Field 1 counts 5 matches.
            Assert.Contains("Switch toggleFastMode off\nListView list1\n  [0]\n    Label \"Field 1\"\n    Label \"5 matches\"", Phone.Screen);
        }

        [Fact]
        public void ScheduleOpensOverviewOfAllMatches()
        {
            // No login here: a guest reaches the overview from the schedule.
            Fixture.LiveEvent(Server);
            Open();
            Phone.Tap("Schedule");
            Phone.Tap("Overview");

            Assert.IsType<AdminMatchOverview>(Phone.Page);
            Assert.Contains("Switch toggleFastMode off", Phone.Screen);
        }
    }
}
