using System;
using Newtonsoft.Json;

namespace InstantClientLogic.Model
{
    public class iLResult : iLBase
    {
        /// <summary>
        /// Foreignkey (un)
        /// </summary>
        public string _EventId { get; set; }
        /// <summary>
        /// Foreignkey
        /// </summary>
        public string _GroupId { get; set; }
        /// <summary>
        /// Foreignkey
        /// </summary>
        public string _MatchId { get; set; }
        public int ScoreHome { get; set; }
        public int ScoreAway { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// PLAN, LIVE, DONE - the state of the match when reported
        /// </summary>
        public string Status { get; set; }
        public string ReportedBy { get; set; }
        public DateTime ReportedAt { get; set; }
        /// <summary>
        /// Time the server received the result.
        /// </summary>
        public DateTime ServerCreatedTime { get; set; }

        [JsonIgnore]
        public iLMatch __Match
        {
            // Resolves on every read through _parent, which must be set and must have non-null
            // Matches. Returns null when no match has _MatchId.
            get { return _parent.GetMatchWithId(_MatchId); }
        }
    }
}
