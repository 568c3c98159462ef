using System;
using System.Collections.Generic;

namespace InstantClientLogic.Model
{
    /// <summary>
    /// Usage counts of an event, in total and per hour for the last hours (index 0 is the current hour).
    /// </summary>
    public class iLStat
    {
        public string _id { get; set; }
        public int Admin { get; set; }
        public int Result { get; set; }
        public int App { get; set; }
        public int Web { get; set; }
        /// <summary>
        /// The hourly lists start empty, not null. Newtonsoft.Json adds into the existing list when
        /// the key is present and leaves it empty when the key is missing.
        /// </summary>
        public List<int> AppH { get; set; } = new List<int>();
        public List<int> WebH { get; set; } = new List<int>();
    }

    /// <summary>
    /// What the app tells the server when it starts.
    /// </summary>
    public class StartupInfo
    {
        public string _id { get; set; }
        public string Admin { get; set; }
        public string Reporter { get; set; }
        public string Culture { get; set; }
        public DateTime LocalTime { get; set; }
        public string Event { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// A message from the server shown at startup, Blocking "true" keeps the app from going on.
    /// </summary>
    public class StartupMsg
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string Blocking { get; set; }
    }
}
