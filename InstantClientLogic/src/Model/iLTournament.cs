using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace InstantClientLogic.Model
{
    public class iLTournament : iLBase
    {
        /// <summary>
        /// Foreignkey (un)
        /// </summary>
        public string _EventId { get; set; }
        /// <summary>
        /// Unique name for this tournament
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Time of the first match
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// Type id: RR, CUP or CL
        /// </summary>
        public string _TypeId { get; set; } = "RR";
        /// <summary>
        /// Foreignkeys of the fields to play on, separated by ;
        /// </summary>
        public string _FieldIds { get; set; }
        public int Match_LengthMinutes { get; set; } = 10;
        public int Match_IntervalLengthMinutes { get; set; } = 5;
        public int RR_PointsWin { get; set; } = 3;
        public int RR_PointsDraw { get; set; } = 1;
        public int RR_NumberOfMatches { get; set; } = 1;
        public bool Cup_PlayBronzeMatch { get; set; }
        public bool CL_PlayBFinals { get; set; }
        public int CL_MaxTeamsPerGroup { get; set; } = 4;
        public int CL_AFinalsCount { get; set; } = 2;
        /// <summary>
        /// Groups of the tournament, set by the server
        /// </summary>
        public List<iLGroup> Groups { get; set; } = new List<iLGroup>();

        [JsonIgnore]
        public TimeSpan __StartTime
        {
            get { return StartTime.TimeOfDay; }
            // Keeps the date of StartTime and drops the seconds, so 18:20:45 becomes 18:20:00 on
            // the same day.
            set { StartTime = new DateTime(StartTime.Year, StartTime.Month, StartTime.Day, value.Hours, value.Minutes, 0); }
        }
        [JsonIgnore]
        public string __Type { get { return iLTournemanetType.GetList().Find(x => x._id.Equals(_TypeId)).Name; } }
        [JsonIgnore]
        public int __TeamsCount
        {
            // Placeholder teams are not counted. _parent and its Teams must be set.
            get { return _parent.Teams.Count(t => t._TournamentId == _id && !t._IsPlaceholderTeam); }
        }
        [JsonIgnore]
        public string __FieldNamesFromIds
        {
            get
            {
                if (string.IsNullOrEmpty(_FieldIds))
                    return "";
                // Empty entries are dropped and ids with no matching field are skipped. Ids "a"
                // and "x" where only "a" exists give just the name of "a".
                var names = _FieldIds.Split(new[] { Configuration.LISTSPLITTER }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(id => _parent.GetFieldWithId(id)).Where(f => f != null).Select(f => f.Name);
                return string.Join(", ", names);
            }
        }
    }
}
