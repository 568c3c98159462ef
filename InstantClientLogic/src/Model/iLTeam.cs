/*
 * Models one team entered in an event, with its tournament and group keys, seeding, standings
 * counters and a cup placing code, plus helpers that resolve those keys for display. A placeholder
 * team can point at another team through _PlaceHolderTeamId, and the display name and pin check
 * then follow that team. __GroupName and __TournamentName go through _parent, while __DisplayName
 * and __Matches read Handler.Current.Event, so both must be set before those are read.
 */
using InstantClientLogic.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace InstantClientLogic.Model
{
    public class iLTeam : iLBase
    {
        private List<iLMatch> _matches;
        /// <summary>
        /// Foreignkey (un)
        /// </summary>
        public string _EventId { get; set; }
        /// <summary>
        /// Unique name for this team
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Value 1 to 255, unique in group if supplied by user, or set by system when creating tournament
        /// </summary>
        public int Seedning { get; set; }
        /// <summary>
        /// Foreignkey (un)
        /// </summary>
        public string _TournamentId { get; set; }
        /// <summary>
        /// Foreignkey (un?)
        /// </summary>
        public string _GroupId { get; set; }
        /// <summary>
        /// Auto
        /// </summary>
        public int Points { get; set; }
        /// <summary>
        /// Auto
        /// </summary>
        public int GoalPos { get; set; }
        /// <summary>
        /// Auto
        /// </summary>
        public int GoalNeg { get; set; }
        /// <summary>
        /// Auto
        /// </summary>
        public int GoalDiff { get; set; }
        /// <summary>
        /// Auto
        /// </summary>
        public int MatchesPlayed { get; set; }
        /// <summary>
        /// Team name becomes empty, if this is true, and the owner can pass on the team id
        /// </summary>
        public bool _IsPlaceholderTeam { get; set; }
        /// <summary>
        /// Cup placing code; the default "X" is shown as an empty string by __Cup_Result.
        /// </summary>
        public string MadeItTo { get; set; } = "X";
        public string _PlaceHolderTeamId { get; set; } = "";

        /// <summary>
        /// For a placeholder team with a target id, returns the target team's name from the current
        /// event; otherwise Name.
        /// </summary>
        [JsonIgnore]
        public string __DisplayName
        {
            get
            {
                if (_IsPlaceholderTeam && !string.IsNullOrEmpty(_PlaceHolderTeamId))
                    return Handler.Current.Event.GetTeamWithId(_PlaceHolderTeamId).Name;
                return Name;
            }
        }

        /// <summary>
        /// A placeholder compares its target id exactly with the current team's id, while a normal
        /// team uses a substring test on its own id.
        /// </summary>
        [JsonIgnore]
        public bool __IsPinned
        {
            get
            {
                if (Handler.Current == null || Handler.Current.Team == null)
                    return false;
                if (_IsPlaceholderTeam && !string.IsNullOrEmpty(_PlaceHolderTeamId))
                    return (_PlaceHolderTeamId == Handler.Current.Team._id);
                return (_id.Contains(Handler.Current.Team._id));
            }
        }
        /// <summary>
        /// Collects, on the first read, the event's matches where this team is home, away or a
        /// decided cup winner on either side; the list is cached in _matches, so matches added to
        /// the event afterwards are not picked up.
        /// </summary>
        [JsonIgnore]
        public List<iLMatch> __Matches
        {
            get
            {
                if (_matches != null)
                    return _matches;
                _matches = new List<iLMatch>();
                foreach (var m in Handler.Current.Event.Matches)
                    if (m._TeamHomeId == _id || m._TeamAwayId == _id || m._Cup_TeamHomeWinnerId == _id || m._Cup_TeamAwayWinnerId == _id)
                        _matches.Add(m);
                return _matches;
            }
        }
        /// <summary>
        /// Empty when the tournament has at most one group or any lookup fails; otherwise "Group "
        /// followed by the group's name.
        /// </summary>
        [JsonIgnore]
        public string __GroupName
        {
            get
            {
                try
                {
                    var tour = _parent.GetTournamentWithId(_TournamentId);
                    if (tour.Groups.Count <= 1)
                        return "";
                    var group = tour.Groups.Find(x => x._id == _GroupId);
                    return "Group " + group.Name;
                }
                catch { return ""; }
            }
        }
        /// <summary>
        /// Falls back to the raw _TournamentId if the tournament cannot be resolved.
        /// </summary>
        [JsonIgnore]
        public string __TournamentName
        {
            get
            {
                try
                {
                    return _parent.GetTournamentWithId(_TournamentId).Name;
                }
                catch
                { return _TournamentId; }
            }
        }
        /// <summary>
        /// Maps the placing code to a shown place: A gives "4", B "3", C "2", D "1", X an empty
        /// string, and any other code the CupResultRound text with the code appended, e.g. "E"
        /// gives that text followed by E.
        /// </summary>
        [JsonIgnore]
        public string __Cup_Result
        {
            get
            {
                try
                {
                    string res = "";
                    switch (MadeItTo)
                    {
                        case "X":
                            res = "";
                            break;
                        case "A":
                            res = "4";
                            break;
                        case "B":
                            res = "3";
                            break;
                        case "C":
                            res = "2";
                            break;
                        case "D":
                            res = "1";
                            break;
                        default:
                            res = ReX.Get("CupResultRound") + MadeItTo;
                            break;
                    }
                    return res;
                }
                catch
                { return MadeItTo; }
            }
        }
    }
}
