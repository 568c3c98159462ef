/*
 * Represents one group inside a tournament, with its event and tournament keys and a type code
 * that defaults to "RR"; __Type looks that code up by _id in iLTournemanetType.GetList and returns
 * its Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace InstantClientLogic.Model
{
    public class iLGroup : iLBase
    {
        private List<iLTeam> _teams;
        /// <summary>
        /// Foreignkey (un)
        /// </summary>
        public string _EventId { get; set; }
        /// <summary>
        /// Foreignkey
        /// </summary>
        public string _TournamentId { get; set; }
        /// <summary>
        /// Unique name for this group
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Type id
        /// </summary>
        public string _TypeId { get { return _typeId; } set { _typeId = value; OnPropertyChanged("_TypeId"); } }
        string _typeId = "RR";

        [JsonIgnore]
        public string __Type { get { return iLTournemanetType.GetList().Find(x => x._id.Equals(_TypeId)).Name; } }
        [JsonIgnore]
        public int __TeamsCount { get { return TeamsInGroup.Count; } }

        [JsonIgnore]
        public List<iLTeam> TeamsInGroup
        {
            get
            {
                // Filters the parent's Teams by _GroupId on the first read and caches the result,
                // so teams added or moved later do not appear here and __TeamsCount keeps the
                // first count; _parent must be set before that first read.
                if (_teams != null)
                    return _teams;
                _teams = _parent.Teams.Where(t => t._GroupId == _id).ToList();
                return _teams;
            }
        }
    }
}
