using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DataApi;
using InstantClientLogic;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using InstantClientLogic.Services;

namespace InstantApp.Tests
{
    /// <summary>
    /// Seeds the data server through Handler, as an organiser's phone would, before the test's phone starts.
    /// </summary>
    public static class Fixture
    {
        public const string Email = "org@example.com";

        /// <summary>
        /// A new event in PLAN; returns its admin PIN (from the mail). Handler.Current.Event is the event.
        /// </summary>
        public static string NewEvent(DataServer server, string name = "Summer Cup")
        {
            // Point every client call at this test's server before Handler.Current is first used
            // below.
            Configuration.DataApiPath = new Uri(server.Url);
            LocalPersistance.Intance = new LocalPersistance();
            // Cleared so no client from an earlier test's server or login is reused.
            BaseService.authenticatedClient = null;
            BaseService.reportingClient = null;
            var h = Handler.Current;
            PINHandler.StoreAdminEmail(Email);
            h.CreateEvent(new iLEvent { Name = name, AdminEmail = Email }).Wait();
            // The admin PIN is only known from the mail, so it is read from the last message;
            // Last() throws if nothing was sent.
            var pin = Regex.Match(server.Outbox.Last().Body, @"admin PIN .*? is (\d+)").Groups[1].Value;
            // PINs are kept encrypted, as the app stores them.
            PINHandler.StoreAdminPIN(iLEvent.Encrypt(pin));
            // Must match ReportedBy in Report.
            PINHandler.StoreReportingName("Adm");
            PINHandler.StoreReportingPIN(iLEvent.Encrypt(h.Event.__ReportingPIN));
            return pin;
        }

        /// <summary>
        /// Two fields, a round robin of four teams and a cup of four teams, LIVE, with some results.
        /// </summary>
        public static string LiveEvent(DataServer server)
        {
            var pin = NewEvent(server);
            var h = Handler.Current;
            // Order matters: fields exist before tournaments list their ids, and results are
            // reported only after the event is LIVE.
            Task.Run(async () =>
            {
                await h.CreateField(new iLField { Name = "Field 1", Location = "North" });
                await h.CreateField(new iLField { Name = "Field 2", Location = "South" });
                // Field ids joined by ';', e.g. "f1;f2".
                var fields = h.Event.Fields[0]._id + ";" + h.Event.Fields[1]._id;
                await AddTournament(new iLTournament { Name = "League", _FieldIds = fields }, "Ants", "Bees", "Cats", "Dogs");
                await AddTournament(new iLTournament { Name = "Cup", _TypeId = "CUP", _FieldIds = fields }, "Eels", "Fish", "Gnus", "Hens");
                h.Event.Status = "LIVE";
                await h.UpdateEvent(h.Event);
                // Match indexes follow Event.Matches; an index past its end throws.
                await Report(0, 2, 1, "DONE");
                await Report(1, 1, 1, "DONE");
            }).Wait();
            return pin;
        }

        /// <summary>
        /// A tournament starting with the event, its teams added one by one.
        /// </summary>
        public static async Task AddTournament(iLTournament t, params string[] teams)
        {
            var h = Handler.Current;
            t.StartTime = h.Event.StartDate;
            await h.CreateTournment(t);
            // Teams are created after the tournament so t._id can be given to each.
            foreach (var name in teams)
                await h.CreateTeam(new iLTeam { Name = name, _TournamentId = t._id });
        }

        /// <summary>
        /// Reports a result of the event's n-th match as reporter "Adm", now unless reportedAt is given.
        /// </summary>
        public static Task Report(int match, int home, int away, string state, string comment = "", DateTime? reportedAt = null)
        {
            var m = Handler.Current.Event.Matches[match];
            return Handler.Current.AddResult(new iLResult { _MatchId = m._id, _GroupId = m._GroupId, ScoreHome = home, ScoreAway = away, Status = state, Comment = comment, ReportedBy = "Adm", ReportedAt = reportedAt ?? DateTime.Now });
        }
    }
}
