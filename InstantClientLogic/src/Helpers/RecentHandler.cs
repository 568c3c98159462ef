using System;
using System.Collections.Generic;
using System.Linq;
using InstantClientLogic.Model;
using Newtonsoft.Json;

namespace InstantClientLogic.Helpers
{
    /// <summary>
    /// The events this phone has opened, newest first, kept through LocalPersistance.
    /// </summary>
    public class RecentHandler
    {
        public enum RecentType
        {
            Guest, Reporting, Admin
        }

        public class RecentEvent : iLEventShort
        {
            public RecentType Type { get; set; }
        }

        private static string _key_recent = "_RECENT";

        /// <summary>
        /// A missing key or an empty value gives an empty list.
        /// </summary>
        private static List<RecentEvent> Load()
        {
            string json = null;
            try
            {
                json = LocalPersistance.Intance.Get(_key_recent);
            }
            catch (KeyNotFoundException) { }
            if (string.IsNullOrEmpty(json))
                return new List<RecentEvent>();
            return JsonConvert.DeserializeObject<List<RecentEvent>>(json);
        }

        public static void Add(string id, RecentType type)
        {
            var list = Load();
            // An existing entry is reused, so each id appears once.
            var item = list.Find(x => x._id == id) ?? new RecentEvent() { _id = id };
            var e = Handler.Current.Event;
            // Name, dates and URL are copied only when id is the open event. Otherwise a new entry
            // holds just the id.
            if (e != null && e._id == id)
            {
                item.Name = e.Name;
                item.StartDate = e.StartDate;
                item.EndDate = e.EndDate;
                item.ServiceURL = e.ServiceURL;
            }
            // Type only rises, in the order Guest, Reporting, Admin. Adding an Admin entry again
            // as Guest keeps Admin.
            if (type > item.Type)
                item.Type = type;
            // Moved to the front, which keeps the list newest first.
            list.Remove(item);
            list.Insert(0, item);
            LocalPersistance.Intance.Set(_key_recent, JsonConvert.SerializeObject(list));
        }

        public static void AddEvent(iLEvent e)
        {
            if (e == null)
                return;
            Add(e._id, RecentType.Guest);
        }

        public static List<iLEventShort> GetEvents()
        {
            return Load().Cast<iLEventShort>().ToList();
        }
    }
}
