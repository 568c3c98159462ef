using InstantClientLogic.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace InstantClientLogic.Model
{
    public class iLEvent : iLBase
    {
        private List<iLTeam> _teams;
        private List<iLField> _fields;
        private List<iLTournament> _tours;
        private List<iLMatch> _matches;
        private List<iLResult> _results;

        public iLEvent()
        {
            // Defaults to today from 09:00 to 18:00 local time.
            StartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 9, 0, 0);
            EndDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 18, 0, 0);
        }

        /// <summary>
        /// Name of game.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// StartDate and time of game.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime StartDate { get; set; }
        /// <summary>
        /// End date and time of game.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Number of days until "service" should kill off this event
        /// </summary>
        public int RecurringDays { get; set; } = 1;
        /// <summary>
        /// EMail of Event Manager/Administrator (for whom the phone home notes are sent to at phone home - usually creator of event).
        /// </summary>
        public string AdminEmail { get; set; }
        /// <summary>
        /// PIN code for admin. Read/write - not to be shared to teams.
        /// </summary>
        public string PinAdmin { get; set; }
        /// <summary>
        /// PIN code for entering results. Stored encrypted, share pin with teams or score keepers.
        /// </summary>
        public string PinResults { get; set; }
        /// <summary>
        /// Time of event creation to document the needed lifetime on the IC Server.
        /// </summary>
        public DateTime ServerCreatedTime { get; set; }
        /// <summary>
        /// The url to use when phone home this event.
        /// </summary>
        public string ServiceURL { get; set; }
        /// <summary>
        /// PLAN, LIVE, DONE
        /// </summary>
        public string Status { get; set; } = States[0];
        /// <summary>
        /// If set to false, the event will be deleted automatically after a day.
        /// 
        /// If set to true it will keep deleting the event information after a day has passed, but fill in new team info if the team information api 
        /// has called. this way the event will self sustain after the creator has set it up.
        /// </summary>
        public bool IsPublic { get; set; }
        /// <summary>
        /// Changes user language and number/date formatting
        /// </summary>
        public string Culture { get; set; }
        /// <summary>
        /// Field for users IP at time of creation
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// Makes a copy of this event
        /// </summary>
        public iLEvent Clone()
        {
            // The lists are new but hold the same element objects, whose _parent still points at
            // this event. Assigning the list properties raises change notifications on
            // Handler.Current as well.
            return new iLEvent()
            {
                _id = this._id,
                Name = this.Name,
                StartDate = this.StartDate,
                EndDate = this.EndDate,
                AdminEmail = this.AdminEmail,
                PinAdmin = this.PinAdmin,
                PinResults = this.PinResults,
                ServerCreatedTime = this.ServerCreatedTime,
                ServiceURL = this.ServiceURL,
                Status = this.Status,
                IsPublic = IsPublic,
                Culture = this.Culture,
                Ip = this.Ip,
                RecurringDays = this.RecurringDays,
                _rev = _rev,
                Teams = this.Teams?.ToList(),
                Fields = this.Fields?.ToList(),
                Tournaments = this.Tournaments?.ToList(),
                Matches = this.Matches?.ToList(),
                Results = this.Results?.ToList(),
            };
        }



        /// <summary>
        /// All teams for event. Probably best to use the GetTeam method. Possible to only set the below if teams is set after the other values have been set. Hence the Get/Set focus.
        /// </summary>
        public List<iLTeam> Teams
        {
            get { return _teams; }
            set
            {
                // The setter calls Handler.Current.OnPropertyChanged, so Handler.Current must be
                // set before any assignment, including JSON deserialization and Clone. The same
                // holds for the other list properties.
                _teams = value;
                Handler.Current.OnPropertyChanged("Teams");
                OnPropertyChanged("Teams");
            }
        }

        public iLTeam GetTeamWithId(string theId)
        {
            // A null or empty id gives null, and so does an id with no match. Teams must not be
            // null.
            if (string.IsNullOrEmpty(theId))
                return null;
            return Teams.Find(x => x._id == theId);
        }

        /// <summary>
        /// All fields for event. Possible to only set the below if teams is set after the other values have been set. Hence the Get/Set focus.
        /// </summary>
        public List<iLField> Fields
        {
            get { return _fields; }
            set
            {
                _fields = value;
                Handler.Current.OnPropertyChanged("Fields");
                OnPropertyChanged("Fields");
            }
        }

        public iLField GetFieldWithId(string theId)
        {
            if (string.IsNullOrEmpty(theId))
                return null;
            return Fields.Find(x => x._id.Equals(theId));
        }

        /// <summary>
        /// All tournaments for event. Possible to only set the below if teams is set after the other values have been set. Hence the Get/Set focus.
        /// </summary>
        public List<iLTournament> Tournaments
        {
            get { return _tours; }
            set
            {
                _tours = value;
                Handler.Current.OnPropertyChanged("Tournaments");
                OnPropertyChanged("Tournaments");
            }
        }

        public iLTournament GetTournamentWithId(string theId)
        {
            if (string.IsNullOrEmpty(theId))
                return null;
            return Tournaments.Find(x => x._id == theId);
        }

        public iLGroup GetGroupWithId(string groupId, string tourId)
        {
            if (string.IsNullOrEmpty(groupId) || string.IsNullOrEmpty(tourId))
                return null;
            // tourId must name an existing tournament. Otherwise Find returns null and reading
            // Groups throws.
            return Tournaments.Find(x => x._id == tourId).Groups.Find(x => x._id == groupId);
        }

        /// <summary>
        /// All matches for event. Possible to only set the below if teams is set after the other values have been set. Hence the Get/Set focus.
        /// </summary>
        public List<iLMatch> Matches
        {
            get { return _matches; }
            set
            {
                _matches = value;
                Handler.Current.OnPropertyChanged("Matches");
                OnPropertyChanged("Matches");
            }
        }

        public iLMatch GetMatchWithId(string theId)
        {
            if (string.IsNullOrEmpty(theId))
                return null;
            return Matches.Find(x => x._id.Equals(theId));
        }

        /// <summary>
        /// All results for event. Possible to only set the below if teams is set after the other values have been set. Hence the Get/Set focus.
        /// </summary>
        public List<iLResult> Results
        {
            get { return _results; }
            set
            {
                _results = value;
                Handler.Current.OnPropertyChanged("Results");
                OnPropertyChanged("Results");
            }
        }
        /// <summary>
        /// Gets the last result based on ServerCreatedTime
        /// </summary>
        public iLResult GetLatestResultForTeam(iLTeam team)
        {
            if (team == null)
                return null;
            iLResult latest = null;
            // Results must not be null. A result whose match cannot be resolved throws inside the
            // try and is skipped. When ServerCreatedTime is equal, the earlier entry in the list
            // wins.
            foreach (var res in Results)
            {
                try
                {
                    if (res.__Match._TeamAwayId == team._id || res.__Match._TeamHomeId == team._id)
                    {
                        if (latest == null || latest.ServerCreatedTime < res.ServerCreatedTime)
                        {
                            latest = res;
                        }
                    }
                }
                catch (Exception) { }
            }
            return latest;
        }
        /// <summary>
        /// PIN code for entering results. Stored encrypted, share pin with teams or score keepers.
        /// </summary>
        [JsonIgnore]
        public string __ReportingPIN
        {
            // A null or empty PinResults reads back as an empty string.
            get { return Decrypt(PinResults); }
            set { PinResults = Encrypt(value); }
        }

        [JsonIgnore]
        public DateTime __StartDate
        {
            get { return StartDate; }
            // Keeps the current hour and minute and zeroes the seconds. A StartDate at 09:30 set
            // to another day gives that day at 09:30:00.
            set { StartDate = new DateTime(value.Year, value.Month, value.Day, StartDate.Hour, StartDate.Minute, 0); }
        }
        [JsonIgnore]
        public TimeSpan __StartTime
        {
            get { return StartDate.TimeOfDay; }
            // Only Hours and Minutes of value are used. 14:45:30 becomes 14:45:00, and 1 day 02:00
            // becomes 02:00 on the same date.
            set { StartDate = new DateTime(StartDate.Year, StartDate.Month, StartDate.Day, value.Hours, value.Minutes, 0); }
        }
        [JsonIgnore]
        public DateTime __EndDate
        {
            get { return EndDate; }
            // Same rule as __StartDate: the date changes and the time of EndDate is kept.
            set { EndDate = new DateTime(value.Year, value.Month, value.Day, EndDate.Hour, EndDate.Minute, 0); }
        }
        [JsonIgnore]
        public TimeSpan __EndTime
        {
            get { return EndDate.TimeOfDay; }
            // Same rule as __StartTime: the date of EndDate is kept and seconds are dropped.
            set { EndDate = new DateTime(EndDate.Year, EndDate.Month, EndDate.Day, value.Hours, value.Minutes, 0); }
        }

        [JsonIgnore]
        public static string[] States = new string[] { "PLAN", "LIVE", "DONE" };
        [JsonIgnore]
        public bool IsStatusPlan
        {
            get { return Status == States[0]; }
        }

        public void SetParentOnSubNodes()
        {
            // All five lists must be non-null. _parent is not serialized, so it is restored here
            // after deserialization. iLResult.__Match and the team and tournament lookups read it.
            // Groups inside tournaments are not reached by this method.
            foreach (var t in Teams)
                t._parent = this;
            foreach (var t in Tournaments)
                t._parent = this;
            foreach (var t in Fields)
                t._parent = this;
            foreach (var t in Matches)
                t._parent = this;
            foreach (var t in Results)
                t._parent = this;
        }

        private static string seed = "PLACEHOLDER_SEED";
        /// <summary>
        /// Each character is shifted up by the key character at the same position, with the key
        /// repeating. A sum past Char.MaxValue wraps by subtracting it, and the output is
        /// URL-escaped. Null or empty input returns an empty string.
        /// </summary>
        public static string Encrypt(string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            int cipherMax = Convert.ToInt32(Char.MaxValue);
            int cipherMin = Convert.ToInt32(Char.MinValue);
            char[] arrMsg = str.ToCharArray();
            char[] arrKey = seed.ToCharArray();

            for (int i = 0; i < arrMsg.Length; ++i)
            {
                // For example, character 100 with key character 10 gives 110, and a sum of 65540
                // wraps to 5.
                int t = Convert.ToInt32(arrMsg[i]) + arrKey[i % arrKey.Length];
                if (t > cipherMax)
                    t -= cipherMax;
                else if (t < cipherMin)
                    t += cipherMax;
                arrMsg[i] = Convert.ToChar(t);
            }

            return Uri.EscapeDataString(new string(arrMsg));
        }

        /// <summary>
        /// Undoes Encrypt: it unescapes, then subtracts the same key character. A negative
        /// difference wraps by adding Char.MaxValue, so 5 - 10 = -5 becomes 65530.
        /// </summary>
        public static string Decrypt(string str)
        {
            if (string.IsNullOrEmpty(str))
                return "";

            int cipherMax = Convert.ToInt32(Char.MaxValue);
            int cipherMin = Convert.ToInt32(Char.MinValue);

            string str2 = Uri.UnescapeDataString(str);

            char[] arrMsg = str2.ToCharArray();
            char[] arrKey = seed.ToCharArray();

            for (int i = 0; i < arrMsg.Length; ++i)
            {
                int t = Convert.ToInt32(arrMsg[i]) - arrKey[i % arrKey.Length];
                if (t > cipherMax)
                    t -= cipherMax;
                else if (t < cipherMin)
                    t += cipherMax;
                arrMsg[i] = Convert.ToChar(t);
            }
            return new string(arrMsg);
        }

        public override void CreateId(string prefix)
        {
            // Uses seven characters from the first 36 table entries, lowercased. Ids are digits
            // and lowercase letters, with 36^7 = 78,364,164,096 possible values after the prefix.
            _id = prefix + RandomIdGenerator.GetBase36(7).ToLower();
        }

        public static class RandomIdGenerator
        {
            private static char[] _base62chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz"
                .ToCharArray();

            private static Random _random = new Random();

            public static string GetBase62(int length)
            {
                var sb = new StringBuilder(length);

                for (int i = 0; i < length; i++)
                {
                    // Next(62) returns 0 to 61, which covers the whole table.
                    var c = _base62chars[_random.Next(62)];
                    sb.Append(c);
                }

                return sb.ToString();
            }

            public static string GetBase36(int length)
            {
                var sb = new StringBuilder(length);

                for (int i = 0; i < length; i++)
                {
                    // Next(36) stops before the lowercase half, so only digits and capitals come
                    // out.
                    var c = _base62chars[_random.Next(36)];
                    sb.Append(c);
                }

                return sb.ToString();
            }
        }
    }
}
