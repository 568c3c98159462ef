using System.Collections.Generic;
using InstantApp.Views.Converter;
using InstantClientLogic.Model;

namespace InstantApp.Views
{
    /// <summary>
    /// The matches of one field (a row of the match overview)
    /// </summary>
    public class GameList : List<iLMatch>
    {
        public iLField Field { get; set; }

        /// <summary>
        /// Field must be set before Name is read.
        /// </summary>
        public string Name
        {
            get { return Field.Name; }
        }

        public string __MatchCount
        {
            get { return ResX.Format("matchUnits", Count); }
        }

        /// <summary>
        /// First match of the field not played yet
        /// </summary>
        public iLMatch __NextMatch
        {
            // Returns null when every match is DONE or the field has no matches.
            get { return Find(x => x.State != "DONE"); }
        }
    }

    /// <summary>
    /// The event's matches per field, fast mode leaves out the matches played
    /// </summary>
    public class LocationList : List<GameList>
    {
        /// <summary>
        /// With no event loaded, the list stays empty. Otherwise there is one group per field, even
        /// when it is empty. Fast mode drops DONE matches, so a field with only finished matches
        /// gets an empty group.
        /// </summary>
        public LocationList(bool fastMode)
        {
            if (Handler.Current.Event == null)
                return;

            foreach (var field in Handler.Current.Event.Fields)
            {
                var games = new GameList { Field = field };
                games.AddRange(Handler.Current.Event.Matches.FindAll(x => x._FieldId == field._id && (!fastMode || x.State != "DONE")));
                Add(games);
            }
        }
    }
}
