/*
 * Provides the fixed catalogue of tournament types, round robin "RR", "CUP" and "CL", each with a
 * display name, description and icon file; iLGroup.__Type searches this list by _id.
 */
using InstantClientLogic.Helpers;
using System.Collections.Generic;

namespace InstantClientLogic.Model
{
    public class iLTournemanetType
    {
        private static List<iLTournemanetType> _List;

        public iLTournemanetType()
        {
        }

        public string _id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }

        /// <summary>
        /// Builds the list on the first call and returns the same instance afterwards, so names and
        /// descriptions keep the ReX.Get text from that first call, and changes a caller makes to
        /// the list are seen by all later callers.
        /// </summary>
        public static List<iLTournemanetType> GetList()
        {
            if (_List == null)
            {
                _List = new List<iLTournemanetType>();
                iLTournemanetType tt = new iLTournemanetType()
                {
                    _id = "RR",
                    Name = ReX.Get("RoundRobinTitle"),
                    Description = ReX.Get("RoundRobinDesc"),
                    Icon = "rr.png"
                };
                _List.Add(tt);
                tt = new iLTournemanetType()
                {
                    _id = "CUP",
                    Name = ReX.Get("CupTitle"),
                    Description = ReX.Get("CupDesc"),
                    Icon = "cup.png"
                };
                _List.Add(tt);
                tt = new iLTournemanetType()
                {
                    _id = "CL",
                    Name = ReX.Get("CLTitle"),
                    Description = ReX.Get("CLDesc"),
                    Icon = "cl.png"
                };
                _List.Add(tt);
            }
            return _List;
        }
    }
}
