// Stands in for the instantLIGA data server's scheduling: written from what the app's pages read
// (groups, matches with Round/MatchNr/NickName, cup placeholders, standings and MadeItTo).
using System;
using System.Collections.Generic;
using System.Linq;
using InstantClientLogic.Model;

namespace DataApi
{
    public class Schedule
    {
        /// <summary>
        /// A cup slot: the teams that may arrive there and the match they come from.
        /// </summary>
        private class Entry
        {
            public string Ids;
            public string MatchId;
        }

        /// <summary>
        /// Rebuilds the groups and matches of a tournament from its teams.
        /// </summary>
        public static void Build(iLEvent e, iLTournament t)
        {
            e.Matches.RemoveAll(m => m._TournamentId == t._id);
            e.Teams.RemoveAll(x => x._TournamentId == t._id && x._IsPlaceholderTeam);
            var teams = e.Teams.Where(x => x._TournamentId == t._id).OrderBy(x => x.Seedning == 0 ? int.MaxValue : x.Seedning).ToList();
            t.Groups = new List<iLGroup>();
            var stages = new List<List<iLMatch>>();
            if (t._TypeId == "CUP")
            {
                var g = NewGroup(e, t, "A", "CUP");
                teams.ForEach(x => x._GroupId = g._id);
                Cup(e, t, g, teams.Select(x => x._id).ToList(), stages);
            }
            else
            {
                int count = t._TypeId == "CL" ? Math.Max(1, (teams.Count + t.CL_MaxTeamsPerGroup - 1) / Math.Max(1, t.CL_MaxTeamsPerGroup)) : 1;
                var groups = Enumerable.Range(0, count).Select(i => NewGroup(e, t, ((char)('A' + i)).ToString(), "RR")).ToList();
                for (int i = 0; i < teams.Count; i++)
                    teams[i]._GroupId = groups[i % count]._id;
                foreach (var g in groups)
                    RoundRobin(e, t, g, teams.Where(x => x._GroupId == g._id).Select(x => x._id).ToList(), stages);
                if (t._TypeId == "CL")
                {
                    // the playoff between placeholders for each group's best (B finals are left out)
                    var playoff = NewGroup(e, t, "A", "CUP");
                    var seeds = new List<string>();
                    for (int rank = 1; rank <= t.CL_AFinalsCount; rank++)
                        foreach (var g in groups.Where(x => teams.Count(y => y._GroupId == x._id) >= rank))
                        {
                            var p = new iLTeam { _id = g._id + "." + rank, _EventId = e._id, _TournamentId = t._id, _GroupId = playoff._id, _IsPlaceholderTeam = true, Name = rank + ". Group " + g.Name, Seedning = seeds.Count + 1 };
                            e.Teams.Add(p);
                            seeds.Add(p._id);
                        }
                    Cup(e, t, playoff, seeds, stages);
                }
            }
            // each stage starts in a new time slot, its matches spread over the tournament's fields
            var fields = (t._FieldIds ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            int f = Math.Max(1, fields.Length), n = 0;
            foreach (var stage in stages)
            {
                if (n % f != 0)
                    n += f - n % f;
                foreach (var m in stage)
                {
                    m.StartTime = t.StartTime.AddMinutes(n / f * (t.Match_LengthMinutes + t.Match_IntervalLengthMinutes));
                    m._FieldId = fields.Length > 0 ? fields[n % f] : null;
                    n++;
                }
                e.Matches.AddRange(stage);
            }
        }

        private static iLGroup NewGroup(iLEvent e, iLTournament t, string name, string type)
        {
            var g = new iLGroup { _EventId = e._id, _TournamentId = t._id, Name = name, _TypeId = type };
            g.CreateId("g-");
            t.Groups.Add(g);
            return g;
        }

        private static iLMatch NewMatch(iLEvent e, iLTournament t, iLGroup g, string home, string away, int round, int nr, string nick)
        {
            var m = new iLMatch { _EventId = e._id, _TournamentId = t._id, _GroupId = g._id, _TeamHomeId = home, _TeamAwayId = away, Round = round, MatchNr = nr, NickName = nick };
            m.CreateId("m-");
            return m;
        }

        private static List<iLMatch> Stage(List<List<iLMatch>> stages, int i)
        {
            while (stages.Count <= i)
                stages.Add(new List<iLMatch>());
            return stages[i];
        }

        /// <summary>
        /// Every pair once per RR_NumberOfMatches (circle method), home and away swapped on every second time.
        /// </summary>
        private static void RoundRobin(iLEvent e, iLTournament t, iLGroup g, List<string> ids, List<List<iLMatch>> stages)
        {
            var list = new List<string>(ids);
            if (list.Count % 2 == 1)
                list.Add(null);
            int n = list.Count, rounds = n - 1;
            for (int rep = 0; rep < t.RR_NumberOfMatches; rep++)
                for (int r = 0; r < rounds; r++)
                {
                    int round = rep * rounds + r + 1, nr = 0;
                    for (int i = 0; i < n / 2; i++)
                    {
                        string a = list[i], b = list[n - 1 - i];
                        if (a != null && b != null)
                            Stage(stages, round - 1).Add(rep % 2 == 0 ? NewMatch(e, t, g, a, b, round, ++nr, null) : NewMatch(e, t, g, b, a, round, ++nr, null));
                    }
                    list.Insert(1, list[n - 1]);
                    list.RemoveAt(n);
                }
        }

        /// <summary>
        /// A knock-out tree by seeding (byes for the best seeds); later matches hold the ids of the teams that may arrive, joined by ';'.
        /// </summary>
        private static void Cup(iLEvent e, iLTournament t, iLGroup g, List<string> seeds, List<List<iLMatch>> stages)
        {
            int size = 1;
            var order = new List<int> { 0 };
            while (size < seeds.Count)
            {
                order = order.SelectMany(x => new[] { x, 2 * size - 1 - x }).ToList();
                size *= 2;
            }
            var entries = order.Select(i => i < seeds.Count ? new Entry { Ids = seeds[i] } : null).ToList();
            int first = stages.Count, round = 0;
            var semis = new List<iLMatch>();
            while (entries.Count > 1)
            {
                round++;
                var next = new List<Entry>();
                int nr = 0;
                for (int i = 0; i < entries.Count; i += 2)
                {
                    Entry a = entries[i], b = entries[i + 1];
                    if (a == null || b == null)
                    {
                        next.Add(a ?? b);
                        continue;
                    }
                    var m = NewMatch(e, t, g, a.Ids, b.Ids, round, ++nr, "(1/" + entries.Count / 2 + ")");
                    m._Cup_TeamHomeWinnerOfMatchId = a.MatchId;
                    m._Cup_TeamAwayWinnerOfMatchId = b.MatchId;
                    Stage(stages, first + round - 1).Add(m);
                    next.Add(new Entry { Ids = a.Ids + ";" + b.Ids, MatchId = m._id });
                    if (entries.Count == 4)
                        semis.Add(m);
                }
                entries = next;
            }
            if (t.Cup_PlayBronzeMatch && semis.Count == 2)
            {
                var m = NewMatch(e, t, g, semis[0]._TeamHomeId + ";" + semis[0]._TeamAwayId, semis[1]._TeamHomeId + ";" + semis[1]._TeamAwayId, round, 1, "(1/1B)");
                m._IsBMatch = true;
                m._Cup_TeamHomeWinnerOfMatchId = semis[0]._id;
                m._Cup_TeamAwayWinnerOfMatchId = semis[1]._id;
                stages[first + round - 1].Insert(0, m);
            }
        }

        /// <summary>
        /// Standings from the DONE matches, group winners into the playoff placeholders, cup winners moved on and MadeItTo.
        /// </summary>
        public static void Recalc(iLEvent e)
        {
            foreach (var x in e.Teams)
            {
                x.Points = x.GoalPos = x.GoalNeg = x.GoalDiff = x.MatchesPlayed = 0;
                x.MadeItTo = "X";
                if (x._IsPlaceholderTeam)
                    x._PlaceHolderTeamId = "";
            }
            foreach (var t in e.Tournaments)
            {
                foreach (var g in t.Groups.Where(x => x._TypeId == "RR"))
                {
                    var ms = e.Matches.Where(m => m._GroupId == g._id).ToList();
                    foreach (var m in ms.Where(m => m.State == iLMatch.States[2]))
                    {
                        Score(e, t, m._TeamHomeId, m.ScoreHome, m.ScoreAway);
                        Score(e, t, m._TeamAwayId, m.ScoreAway, m.ScoreHome);
                    }
                    if (ms.Count == 0 || ms.Any(m => m.State != iLMatch.States[2]))
                        continue;
                    var ranked = e.Teams.Where(x => x._GroupId == g._id).OrderByDescending(x => x.Points).ThenByDescending(x => x.GoalDiff).ThenByDescending(x => x.GoalPos).ToList();
                    for (int i = 0; i < ranked.Count; i++)
                    {
                        var p = e.GetTeamWithId(g._id + "." + (i + 1));
                        if (p != null)
                            p._PlaceHolderTeamId = ranked[i]._id;
                    }
                }
                foreach (var g in t.Groups.Where(x => x._TypeId == "CUP"))
                    CupProgress(e, g);
            }
        }

        private static void Score(iLEvent e, iLTournament t, string id, int own, int other)
        {
            var team = e.GetTeamWithId(id);
            if (team == null)
                return;
            team.MatchesPlayed++;
            team.GoalPos += own;
            team.GoalNeg += other;
            team.GoalDiff = team.GoalPos - team.GoalNeg;
            team.Points += own > other ? t.RR_PointsWin : own == other ? t.RR_PointsDraw : 0;
        }

        private static void CupProgress(iLEvent e, iLGroup g)
        {
            var outcome = new Dictionary<string, string[]>();
            var ms = e.Matches.Where(m => m._GroupId == g._id).OrderBy(m => m.Round).ToList();
            foreach (var m in ms)
            {
                m._Cup_TeamHomeWinnerId = Arrived(e, outcome, m._TeamHomeId, m._Cup_TeamHomeWinnerOfMatchId, m._IsBMatch);
                m._Cup_TeamAwayWinnerId = Arrived(e, outcome, m._TeamAwayId, m._Cup_TeamAwayWinnerOfMatchId, m._IsBMatch);
                string home = Team(e, m._TeamHomeId, m._Cup_TeamHomeWinnerId), away = Team(e, m._TeamAwayId, m._Cup_TeamAwayWinnerId);
                if (m.State != iLMatch.States[2] || home == null || away == null || m.ScoreHome == m.ScoreAway)
                    continue;
                string winner = m.ScoreHome > m.ScoreAway ? home : away, loser = winner == home ? away : home;
                outcome[m._id] = new[] { winner, loser };
                if (m._IsBMatch)
                {
                    MadeIt(e, g, winner, "B");
                    MadeIt(e, g, loser, "A");
                }
                else if (m.NickName == "(1/1)")
                {
                    MadeIt(e, g, winner, "D");
                    MadeIt(e, g, loser, "C");
                }
                else if (m.NickName != "(1/2)")
                    MadeIt(e, g, loser, m.Round.ToString());
                else if (!ms.Any(x => x._IsBMatch))
                    MadeIt(e, g, loser, "B");
            }
        }

        /// <summary>
        /// The team decided for a side: the winner (loser for a B match) of the match before, or the team a placeholder stands for.
        /// </summary>
        private static string Arrived(iLEvent e, Dictionary<string, string[]> outcome, string id, string fromMatch, bool loser)
        {
            string[] o;
            if (!string.IsNullOrEmpty(fromMatch))
                return outcome.TryGetValue(fromMatch, out o) ? o[loser ? 1 : 0] : null;
            var p = e.GetTeamWithId(id);
            return p != null && p._IsPlaceholderTeam && p._PlaceHolderTeamId != "" ? p._PlaceHolderTeamId : null;
        }

        /// <summary>
        /// The real team playing a side, null while not decided.
        /// </summary>
        private static string Team(iLEvent e, string id, string winnerId)
        {
            if (!string.IsNullOrEmpty(winnerId))
                return winnerId;
            var team = e.GetTeamWithId(id);
            return team == null || team._IsPlaceholderTeam ? null : id;
        }

        private static void MadeIt(iLEvent e, iLGroup g, string id, string to)
        {
            foreach (var x in e.Teams.Where(x => x._GroupId == g._id && (x._id == id || x._PlaceHolderTeamId == id)))
                x.MadeItTo = to;
        }

        /// <summary>
        /// Whether both teams of a match are known (cup matches wait for the matches before).
        /// </summary>
        public static bool HasTeams(iLEvent e, iLMatch m)
        {
            return Team(e, m._TeamHomeId, m._Cup_TeamHomeWinnerId) != null && Team(e, m._TeamAwayId, m._Cup_TeamAwayWinnerId) != null;
        }
    }
}
