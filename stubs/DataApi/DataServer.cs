// Stands in for the instantLIGA data server: written from the app's service calls (Configuration's paths,
// the bodies and status codes of InstantClientLogic.Services). Events live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using InstantClientLogic.Model;
using Newtonsoft.Json;

namespace DataApi
{
    /// <summary>
    /// A mail the server sends (kept in the outbox and printed on the console).
    /// </summary>
    public class Mail
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class DataServer
    {
        private HttpListener _listener;
        private Dictionary<string, iLEvent> _events = new Dictionary<string, iLEvent>();
        // the admin PINs (encrypted as the app sends them), never part of an answer
        private Dictionary<string, string> _adminPins = new Dictionary<string, string>();
        private Dictionary<string, iLStat> _stats = new Dictionary<string, iLStat>();
        // reads per event, type and hour
        private Dictionary<string, int> _hours = new Dictionary<string, int>();
        private static Random _random = new Random();

        /// <summary>
        /// Base address of the data API, ends in "/api/".
        /// </summary>
        public string Url { get; private set; }
        public List<Mail> Outbox { get; } = new List<Mail>();
        /// <summary>
        /// Message startupinfo answers with, null = none.
        /// </summary>
        public StartupMsg StartupMessage { get; set; }

        /// <summary>
        /// Starts serving at url (port 0 = a free port).
        /// </summary>
        public static DataServer Start(string url)
        {
            var uri = new Uri(url);
            int port = uri.Port;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new DataServer { Url = $"http://{uri.Host}:{port}/api/" };
            server._listener = new HttpListener();
            server._listener.Prefixes.Add($"http://{uri.Host}:{port}/");
            server._listener.Start();
            Task.Run(server.Listen);
            return server;
        }

        public void Stop()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            int status;
            string body = null;
            try
            {
                string input = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                lock (_events)
                    status = Route(ctx.Request, input, out body);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                status = 500;
            }
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private int Route(HttpListenerRequest req, string input, out string body)
        {
            body = null;
            string method = req.HttpMethod;
            var seg = req.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (seg.Length < 2 || seg[0] != "api")
                return 404;
            if (seg[1] == "startupinfo")
            {
                body = JsonConvert.SerializeObject(StartupMessage);
                return 200;
            }
            if (seg[1] == "event" && seg.Length == 2)
            {
                if (method == "GET")
                {
                    body = JsonConvert.SerializeObject(_events.Values.Select(x => new iLEventShort { _id = x._id, Name = x.Name, StartDate = x.StartDate, EndDate = x.EndDate, ServiceURL = x.ServiceURL }));
                    return 200;
                }
                body = JsonConvert.SerializeObject(CreateEvent(JsonConvert.DeserializeObject<iLEvent>(input)));
                return 200;
            }
            iLEvent e;
            bool byId = seg[1] == "event" || seg[1] == "auth";
            if (seg.Length < (byId ? 3 : 4) || !_events.TryGetValue(byId ? seg[2] : seg[1], out e))
                return 404;
            var stat = _stats[e._id];
            if (seg[1] == "auth")
                return IsAllowed(req, e, e.AdminEmail, _adminPins[e._id]) ? 200 : 401;
            if (seg[1] == "event" && method == "GET")
            {
                if (req.Headers["app"] != null)
                {
                    stat.App++;
                    Count(e, "app");
                }
                if (req.Headers["web"] != null)
                {
                    stat.Web++;
                    Count(e, "web");
                }
                body = JsonConvert.SerializeObject(e);
                return 200;
            }
            string kind = byId ? "event" : seg[3];
            string itemId = seg.Length > 4 ? seg[4] : null;
            if (kind == "stat" && method == "GET")
            {
                stat.AppH = Hours(e, "app");
                stat.WebH = Hours(e, "web");
                body = JsonConvert.SerializeObject(stat);
                return 200;
            }
            if (kind == "resetpw")
            {
                // mailed to the event's admin whoever asks, the PIN never goes back in the answer
                MailPin(e);
                return 200;
            }
            if (kind == "result")
            {
                if (!IsAllowed(req, e, null, e.PinResults))
                    return 401;
                var r = JsonConvert.DeserializeObject<iLResult>(input);
                var match = e.GetMatchWithId(r._MatchId);
                if (match == null)
                    return 404;
                if (e.Status == iLEvent.States[0] || !Schedule.HasTeams(e, match)
                    || (r.Status == iLMatch.States[2] && r.ScoreHome == r.ScoreAway && e.GetGroupWithId(match._GroupId, match._TournamentId)._TypeId == "CUP"))
                    return 205;
                r.CreateId("r-");
                r._EventId = e._id;
                r.ServerCreatedTime = DateTime.Now;
                e.Results.Add(r);
                match.ScoreHome = r.ScoreHome;
                match.ScoreAway = r.ScoreAway;
                match.State = r.Status;
                stat.Result++;
            }
            else
            {
                if (!IsAllowed(req, e, e.AdminEmail, _adminPins[e._id]))
                    return 401;
                stat.Admin++;
                if (!Write(e, kind, method, itemId, input))
                    return 404;
                if (kind == "event" && method == "DELETE")
                    return 200;
            }
            // handed out in start time order (stable), as the app takes the first PLAN match as the next one
            e.Matches = e.Matches.OrderBy(x => x.StartTime).ToList();
            Schedule.Recalc(e);
            body = JsonConvert.SerializeObject(e);
            return 200;
        }

        /// <summary>
        /// Basic credentials "eventId:email-or-name:PIN", the PIN encrypted as the app stores it.
        /// </summary>
        private bool IsAllowed(HttpListenerRequest req, iLEvent e, string email, string pin)
        {
            var auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic "))
                return false;
            var cred = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
            int first = cred.IndexOf(':'), last = cred.LastIndexOf(':');
            if (first == last || cred.Substring(0, first) != e._id || cred.Substring(last + 1) != pin)
                return false;
            return email == null || string.Equals(cred.Substring(first + 1, last - first - 1), email, StringComparison.OrdinalIgnoreCase);
        }

        private iLEvent CreateEvent(iLEvent e)
        {
            do
                e.CreateId("iL-");
            while (_events.ContainsKey(e._id));
            e.Teams = new List<iLTeam>();
            e.Fields = new List<iLField>();
            e.Tournaments = new List<iLTournament>();
            e.Matches = new List<iLMatch>();
            e.Results = new List<iLResult>();
            e.ServerCreatedTime = DateTime.Now;
            e.PinAdmin = null;
            e.__ReportingPIN = _random.Next(1000, 10000).ToString();
            _adminPins[e._id] = iLEvent.Encrypt(_random.Next(1000, 10000).ToString());
            _events[e._id] = e;
            _stats[e._id] = new iLStat { _id = e._id, Admin = 1 };
            MailPin(e);
            return e;
        }

        private void MailPin(iLEvent e)
        {
            var mail = new Mail
            {
                To = e.AdminEmail,
                Subject = "instantLIGA admin PIN for " + e.Name,
                Body = $"The admin PIN of {e.Name} ({e._id}) is {iLEvent.Decrypt(_adminPins[e._id])}. The reporting PIN is {e.__ReportingPIN}."
            };
            Outbox.Add(mail);
            Console.WriteLine($"Mail to {mail.To}: {mail.Subject}{Environment.NewLine}{mail.Body}");
        }

        /// <summary>
        /// The admin's writes; false when the item is not there.
        /// </summary>
        private bool Write(iLEvent e, string kind, string method, string itemId, string input)
        {
            bool plan = e.Status == iLEvent.States[0];
            switch (kind + " " + method)
            {
                case "event PUT":
                    var ev = JsonConvert.DeserializeObject<iLEvent>(input);
                    if (ev.Status == iLEvent.States[0] && !plan)
                    {
                        e.Results.Clear();
                        foreach (var m in e.Matches)
                        {
                            m.State = iLMatch.States[0];
                            m.ScoreHome = m.ScoreAway = 0;
                        }
                    }
                    foreach (var t in ev.Tournaments ?? new List<iLTournament>())
                    {
                        var old = e.GetTournamentWithId(t._id);
                        if (old == null || old.StartTime == t.StartTime)
                            continue;
                        foreach (var m in e.Matches.Where(x => x._TournamentId == t._id))
                            m.StartTime += t.StartTime - old.StartTime;
                        old.StartTime = t.StartTime;
                    }
                    e.Name = ev.Name;
                    e.StartDate = ev.StartDate;
                    e.EndDate = ev.EndDate;
                    e.RecurringDays = ev.RecurringDays;
                    e.Status = ev.Status;
                    e.IsPublic = ev.IsPublic;
                    e.Culture = ev.Culture;
                    if (!string.IsNullOrEmpty(ev.PinResults))
                        e.PinResults = ev.PinResults;
                    return true;
                case "event DELETE":
                    _events.Remove(e._id);
                    return true;
                case "stat PUT":
                    var s = JsonConvert.DeserializeObject<iLStat[]>(input).FirstOrDefault();
                    if (s != null)
                        _stats[e._id] = new iLStat { _id = e._id, Admin = s.Admin, Result = s.Result, App = s.App, Web = s.Web };
                    return true;
                case "field POST":
                    var f = JsonConvert.DeserializeObject<iLField>(input);
                    f.CreateId("f-");
                    f._EventId = e._id;
                    e.Fields.Add(f);
                    return true;
                case "field PUT":
                    return Replace(e.Fields, JsonConvert.DeserializeObject<iLField>(input)) != null;
                case "field DELETE":
                    if (e.Fields.RemoveAll(x => x._id == itemId) == 0)
                        return false;
                    foreach (var m in e.Matches.Where(x => x._FieldId == itemId))
                        m._FieldId = null;
                    foreach (var t in e.Tournaments.Where(x => (x._FieldIds ?? "").Split(';').Contains(itemId)).ToList())
                    {
                        t._FieldIds = string.Join(";", t._FieldIds.Split(';').Where(x => x != itemId));
                        if (plan)
                            Schedule.Build(e, t);
                    }
                    return true;
                case "tournament POST":
                    var nt = JsonConvert.DeserializeObject<iLTournament>(input);
                    nt.CreateId("t-");
                    nt._EventId = e._id;
                    e.Tournaments.Add(nt);
                    if (plan)
                        Schedule.Build(e, nt);
                    return true;
                case "tournament PUT":
                    var ut = JsonConvert.DeserializeObject<iLTournament>(input);
                    var ot = Replace(e.Tournaments, ut);
                    if (ot == null)
                        return false;
                    ut.Groups = ot.Groups;
                    if (plan)
                        Schedule.Build(e, ut);
                    return true;
                case "tournament DELETE":
                    if (e.Tournaments.RemoveAll(x => x._id == itemId) == 0)
                        return false;
                    e.Teams.RemoveAll(x => x._TournamentId == itemId);
                    e.Matches.RemoveAll(x => x._TournamentId == itemId);
                    e.Results.RemoveAll(x => e.GetMatchWithId(x._MatchId) == null);
                    return true;
                case "team POST":
                    var team = JsonConvert.DeserializeObject<iLTeam>(input);
                    team.CreateId("tm-");
                    team._EventId = e._id;
                    e.Teams.Add(team);
                    Rebuild(e, plan, team._TournamentId);
                    return true;
                case "team PUT":
                    var ut2 = JsonConvert.DeserializeObject<iLTeam>(input);
                    var old2 = Replace(e.Teams, ut2);
                    if (old2 == null)
                        return false;
                    ut2._GroupId = old2._GroupId;
                    Rebuild(e, plan, old2._TournamentId);
                    if (ut2._TournamentId != old2._TournamentId)
                        Rebuild(e, plan, ut2._TournamentId);
                    return true;
                case "team DELETE":
                    var gone = e.GetTeamWithId(itemId);
                    if (gone == null)
                        return false;
                    e.Teams.Remove(gone);
                    Rebuild(e, plan, gone._TournamentId);
                    return true;
                case "match PUT":
                    var um = JsonConvert.DeserializeObject<iLMatch>(input);
                    var match = e.GetMatchWithId(um._id);
                    if (match == null)
                        return false;
                    match.StartTime = um.StartTime;
                    match._FieldId = um._FieldId;
                    match.State = um.State;
                    match.ScoreHome = um.ScoreHome;
                    match.ScoreAway = um.ScoreAway;
                    return true;
                case "match DELETE":
                    e.Results.RemoveAll(x => x._MatchId == itemId);
                    return e.Matches.RemoveAll(x => x._id == itemId) > 0;
            }
            return false;
        }

        private static T Replace<T>(List<T> list, T item) where T : iLBase
        {
            int i = list.FindIndex(x => x._id == item._id);
            if (i < 0)
                return null;
            var old = list[i];
            list[i] = item;
            return old;
        }

        private static void Rebuild(iLEvent e, bool plan, string tournamentId)
        {
            var t = e.GetTournamentWithId(tournamentId);
            if (plan && t != null)
                Schedule.Build(e, t);
        }

        private static DateTime Hour(DateTime t)
        {
            return new DateTime(t.Year, t.Month, t.Day, t.Hour, 0, 0);
        }

        private void Count(iLEvent e, string type)
        {
            var key = e._id + type + Hour(DateTime.Now).Ticks;
            _hours.TryGetValue(key, out int n);
            _hours[key] = n + 1;
        }

        /// <summary>
        /// Counts of the last 14 hours, index 0 = the current hour.
        /// </summary>
        private List<int> Hours(iLEvent e, string type)
        {
            var now = Hour(DateTime.Now);
            return Enumerable.Range(0, 14).Select(i =>
            {
                _hours.TryGetValue(e._id + type + now.AddHours(-i).Ticks, out int n);
                return n;
            }).ToList();
        }
    }
}
