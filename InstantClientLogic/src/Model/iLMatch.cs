/*
 * Models one scheduled match of a tournament, with its teams, cup feeder links, start time, field
 * and scores, and turns those keys into display text and checks. Lookups go through _parent, the
 * owning event that SetParentOnSubNodes assigns, using its GetTeamWithId, GetFieldWithId,
 * GetTournamentWithId, GetGroupWithId and GetMatchWithId, so _parent must be set before a derived
 * property is read. A team id containing ';' marks a cup slot not yet filled by one team; until a
 * _Cup_Team...WinnerId is written, the side is named from its feeding match's DisplayName.
 */
using InstantClientLogic.Helpers;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Text;
using System;

namespace InstantClientLogic.Model
{

    public class iLMatch : iLBase
    {
        /// <summary>
        /// PLAN, LIVE, DONE
        /// </summary>
        public string State { get; set; } = States[0];

        /// <summary>
        /// Assigning through the properties rather than the backing fields makes each score raise
        /// its change notification when a match is created; both start at 0 either way.
        /// </summary>
        public iLMatch()
        {
            ScoreHome = 0;
            ScoreAway = 0;
        }

        /// <summary>
        /// Foreignkey (un)
        /// </summary>
        public string _EventId { get; set; }
        /// <summary>
        /// Foreignkey
        /// </summary>
        public string _TeamHomeId { get; set; }
        /// <summary>
        /// Foreignkey
        /// </summary>
        public string _TeamAwayId { get; set; }

        /// <summary>
        /// If a home team has not been fully populated, then there is a winner of match which will play (for the away team) w8ing.
        /// Foreignkey
        /// </summary>
        public string _Cup_TeamHomeWinnerOfMatchId { get; set; }
        /// <summary>
        /// If a away team has not been fully populated, then there is a winner of match which will play (for home team) w8ing.
        /// Foreignkey
        /// </summary>
        public string _Cup_TeamAwayWinnerOfMatchId { get; set; }
        /// <summary>
        /// If this match is a loser play-off cup match (called B-match).
        /// </summary>
        public bool _IsBMatch { get; set; }
        /// <summary>
        /// If a home team has been decided, then there is a actual team winner here (and a Foreignkey).
        /// Foreignkey
        /// </summary>
        public string _Cup_TeamHomeWinnerId { get; set; }
        /// <summary>
        /// If away team has been decided, then there is a actual team winner here (and a Foreignkey).
        /// Foreignkey
        /// </summary>
        public string _Cup_TeamAwayWinnerId { get; set; }
        /// <summary>
        /// Scheduled time to start match, initial value is when event actually start. 
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Intended playing field.
        /// </summary>
        public string _FieldId { get; set; }
        /// <summary>
        /// Foreignkey
        /// </summary>
        public string _TournamentId { get; set; }
        /// <summary>
        /// Foreignkey
        /// </summary>
        public string _GroupId { get; set; }
        /// <summary>
        /// Typically rounds with one or more, for 3,4,5 teams that play one or more time, but for cup this is the game sequence or what it is later called playoff stage
        /// </summary>
        public int Round { get; set; }
        /// <summary>
        /// A game number referencing the Round. For CUP and playoff B-matches there will only be one game per round, but several B-game may exist.
        /// </summary>
        public int MatchNr { get; set; }
        /// <summary>
        /// The Inventor of this (for easy remembering when playing etc.)
        /// </summary>
        public string NickName { get; set; }


        private int _scoreHome;

        /// <summary>
        /// Raises OnPropertyChanged on every assignment, even when the new score equals the old
        /// one; ScoreAway follows the same rule.
        /// </summary>
        public int ScoreHome
        {
            get { return _scoreHome; }
            set
            {
                _scoreHome = value;
                OnPropertyChanged("ScoreHome");
            }
        }

        private int _scoreAway;

        public int ScoreAway
        {
            get { return _scoreAway; }
            set
            {
                _scoreAway = value;
                OnPropertyChanged("ScoreAway");
            }
        }

        /// <summary>
        /// A match in a round-robin group may always change state; in any other group both sides
        /// must be a real team, either a decided cup winner id or a team id without ';'.
        /// </summary>
        [JsonIgnore]
        public bool __CanChangeState
        {
            get
            {
                // GetGroupWithId searches the tournament first, so both _GroupId and _TournamentId
                // must match.
                var group = _parent.GetGroupWithId(_GroupId, _TournamentId);
                if (group._TypeId == "RR") //round robin always ok!
                    return true;
                // Example: in a CUP group, home id "a;b" with no home winner id gives home false,
                // so the check returns false even when the away side is a plain team id.
                bool home = (!string.IsNullOrEmpty(_Cup_TeamHomeWinnerId) || !_TeamHomeId.Contains(";"));
                bool away = (!string.IsNullOrEmpty(_Cup_TeamAwayWinnerId) || !_TeamAwayId.Contains(";"));
                return (home && away);
            }
        }

        /// <summary>
        /// Changes only the day of StartTime, keeping its hour and minute and dropping seconds;
        /// e.g. StartTime at 14:30:20 and a value on another day at 09:00 give that other day at
        /// 14:30:00.
        /// </summary>
        [JsonIgnore]
        public DateTime __Date
        {
            get { return StartTime; }
            set { StartTime = new DateTime(value.Year, value.Month, value.Day, StartTime.Hour, StartTime.Minute, 0); }
        }
        /// <summary>
        /// Changes only the time of day, keeping the date; a value of 10:15:45 sets StartTime to
        /// 10:15:00 on the same day, because seconds are always written as 0.
        /// </summary>
        [JsonIgnore]
        public TimeSpan __Time
        {
            get { return StartTime.TimeOfDay; }
            set { StartTime = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, value.Hours, value.Minutes, 0); }
        }
        /// <summary>
        /// Empty for an unset StartTime, only "HH:mm" when the match is on today's local date,
        /// otherwise the time followed by weekday, day and month with a trailing space, formatted
        /// with the current culture; any formatting error yields an empty string.
        /// </summary>
        [JsonIgnore]
        public string __HumanStartDateTime
        {
            get
            {
                try
                {
                    if (StartTime == DateTime.MinValue)
                        return "";
                    if (StartTime.Date == DateTime.Now.Date)
                        return StartTime.ToString("HH:mm");
                    return StartTime.ToString("HH:mm, ddd dd-MMM ");
                }
                catch { return ""; }
            }
        }
        /// <summary>
        /// Computed, not stored: StartTime plus the owning tournament's Match_LengthMinutes, e.g. a
        /// 14:30 start with 12-minute matches ends at 14:42, and it moves if the tournament's
        /// length changes.
        /// </summary>
        [JsonIgnore]
        public DateTime __EndTime
        {
            get { return StartTime.AddMinutes(_parent.GetTournamentWithId(_TournamentId).Match_LengthMinutes); }
        }
        /// <summary>
        /// Null when no field is assigned or the field cannot be resolved on the event, since the
        /// catch turns a failed lookup into null.
        /// </summary>
        [JsonIgnore]
        public string __FieldNameFromId
        {
            get
            {
                if (string.IsNullOrEmpty(_FieldId))
                    return null;
                try
                {
                    return _parent.GetFieldWithId(_FieldId).Name;
                }
                catch (Exception) { return null; }
            }
        }
        [JsonIgnore]
        public string __TournamentNameFromId
        {
            get
            {
                if (string.IsNullOrEmpty(_TournamentId))
                    return null;
                try
                {
                    return _parent.GetTournamentWithId(_TournamentId).Name;
                }
                catch (Exception) { return null; }
            }
        }
        [JsonIgnore]
        public string __GroupNameFromId
        {
            get
            {
                if (string.IsNullOrEmpty(_GroupId))
                    return null;
                try
                {
                    return _parent.GetGroupWithId(_GroupId, _TournamentId).Name;
                }
                catch (Exception) { return null; }
            }
        }
        [JsonIgnore]
        public string __FieldLocationFromId
        {
            get
            {
                if (string.IsNullOrEmpty(_FieldId))
                    return null;
                try
                {
                    return _parent.GetFieldWithId(_FieldId).Location;
                }
                catch (Exception) { return null; }
            }
        }

        /// <summary>
        /// Round-robin groups give the MatchRound text, the round, the MatchNumber text and the
        /// match number, with a group label and name in front only in a CL tournament with more
        /// than one group; other group types are playoff matches named from NickName.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                StringBuilder dspn = new StringBuilder();

                iLTournament tour = _parent.GetTournamentWithId(_TournamentId);
                iLGroup group = tour.Groups.Find(x => x._id == _GroupId);
                if (group._TypeId == "RR")
                {
                    if (tour._TypeId == "CL" && tour.Groups.Count > 1)
                    {
                        dspn.Append(ReX.Get("MatchGroup"));
                        dspn.Append(" ");
                        dspn.Append(group.Name);
                        dspn.Append(" ");
                    }
                    dspn.Append(ReX.Get("MatchRound"));
                    dspn.Append(" ");
                    dspn.Append(Round);
                    dspn.Append(" ");
                    dspn.Append(ReX.Get("MatchNumber"));
                    dspn.Append(" ");
                    dspn.Append(MatchNr);
                }
                else
                {
                    if (tour._TypeId == "CL")
                    {
                        // In a CL playoff the group name is prefixed only when CL_PlayBFinals is
                        // set, and the MatchPlayoff text follows for every CL playoff.
                        if (tour.CL_PlayBFinals)
                        {
                            dspn.Append(group.Name);
                            dspn.Append(" ");
                        }
                        dspn.Append(ReX.Get("MatchPlayoff"));
                        dspn.Append(" ");
                    }
                    // NickName picks the stage: text containing "1/1B" gives the MatchBronze
                    // label, "(1/1)" the final, "(1/2)" a semifinal followed by MatchNr, and
                    // anything else falls back to round and match number as for round robin.
                    if (NickName.Contains("1/1B"))
                        dspn.Append(ReX.Get("MatchBronze"));
                    else if (NickName.Contains("(1/1)"))
                        dspn.Append(ReX.Get("MatchFinal"));
                    else if (NickName.Contains("(1/2)"))
                    {
                        dspn.Append(ReX.Get("MatchSemi"));
                        dspn.Append(" ");
                        dspn.Append(MatchNr);
                    }
                    else
                    {
                        dspn.Append(ReX.Get("MatchRound"));
                        dspn.Append(" ");
                        dspn.Append(Round);
                        dspn.Append(" ");
                        dspn.Append(ReX.Get("MatchNumber"));
                        dspn.Append(" ");
                        dspn.Append(MatchNr);
                    }
                }

                return dspn.ToString();
            }
        }
        /// <summary>
        /// Resolved in order: an empty id calls Debugger.Break and returns null; a decided cup
        /// winner's name comes next; a ';' id shows the "Vinder" text, or "Taber" for a B-match,
        /// plus the DisplayName of the match in _Cup_TeamHomeWinnerOfMatchId; otherwise the plain
        /// team's name. Any exception during lookup returns the raw _TeamHomeId.
        /// </summary>
        [JsonIgnore]
        public string TeamHomeName
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(_TeamHomeId))
                    {
                        Debugger.Break();
                        return null;
                    }
                    if (!string.IsNullOrEmpty(_Cup_TeamHomeWinnerId))
                        return _parent.GetTeamWithId(_Cup_TeamHomeWinnerId).Name;
                    if (_TeamHomeId.Contains(";"))
                    {
                        if (!_IsBMatch)
                            return string.Format("{0} {1}", ReX.Get("Vinder"), _parent.GetMatchWithId(_Cup_TeamHomeWinnerOfMatchId).DisplayName);
                        else
                            return string.Format("{0} {1}", ReX.Get("Taber"), _parent.GetMatchWithId(_Cup_TeamHomeWinnerOfMatchId).DisplayName);
                    }
                    else
                        return _parent.GetTeamWithId(_TeamHomeId).Name;
                }
                catch (Exception) { return _TeamHomeId; }
            }
        }

        /// <summary>
        /// Same resolution order as TeamHomeName, using the away ids and
        /// _Cup_TeamAwayWinnerOfMatchId.
        /// </summary>
        [JsonIgnore]
        public string TeamAwayName
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(_TeamAwayId))
                    {
                        Debugger.Break();
                        return null;
                    }
                    if (!string.IsNullOrEmpty(_Cup_TeamAwayWinnerId))
                        return _parent.GetTeamWithId(_Cup_TeamAwayWinnerId).Name;
                    if (_TeamAwayId.Contains(";"))
                    {
                        if (!_IsBMatch)
                            return string.Format("{0} {1}", ReX.Get("Vinder"), _parent.GetMatchWithId(_Cup_TeamAwayWinnerOfMatchId).DisplayName);
                        else
                            return string.Format("{0} {1}", ReX.Get("Taber"), _parent.GetMatchWithId(_Cup_TeamAwayWinnerOfMatchId).DisplayName);
                    }
                    else
                        return _parent.GetTeamWithId(_TeamAwayId).Name;
                }
                catch (Exception) { return _TeamAwayId; }
            }
        }

        /// <summary>
        /// True when the handler's current team is on the home side, checking the decided cup
        /// winner id if set, otherwise the home id; Contains is a substring test, so a ';' home id
        /// that includes the current team's id also counts.
        /// </summary>
        [JsonIgnore]
        public bool __IsHomePinned
        {
            get
            {
                if (Handler.Current == null || Handler.Current.Team == null)
                    return false;
                if (string.IsNullOrEmpty(_Cup_TeamHomeWinnerId))
                    return _TeamHomeId.Contains(Handler.Current.Team._id);
                else
                    return _Cup_TeamHomeWinnerId.Contains(Handler.Current.Team._id);
            }
        }
        /// <summary>
        /// Same rule as __IsHomePinned, applied to the away ids.
        /// </summary>
        [JsonIgnore]
        public bool __IsAwayPinned
        {
            get
            {
                if (Handler.Current == null || Handler.Current.Team == null)
                    return false;
                if (string.IsNullOrEmpty(_Cup_TeamAwayWinnerId))
                    return _TeamAwayId.Contains(Handler.Current.Team._id);
                else
                    return _Cup_TeamAwayWinnerId.Contains(Handler.Current.Team._id);
            }
        }

        /// <summary>
        /// Same codes as iLEvent.States in the same order; index 0, "PLAN", is the initial State of
        /// each new match.
        /// </summary>
        [JsonIgnore]
        public static string[] States = new string[] { "PLAN", "LIVE", "DONE" };
    }
}
