/*
 * Extends Models.Event with client behaviour. Constructing an Event makes it Handler.Current.Event
 * when a Handler exists, and always raises CoreEvents.OnEventLoaded. TransferData merges another
 * instance's ids, refresh flags, save state, games and attendees into this one. A full transfer
 * also copies sync timestamps and score properties, while onlyReal instead recalculates player
 * properties of changed games. LocationFreeAll frees location attendees whose group has no running
 * game, then saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using InstantClientLogic.Global;

namespace InstantClientLogic.Model
{
    public class Event : Models.Event
    {


        public bool UnlockReporting(string pin)
        {
            // Returns false unless pin equals ReportingPin exactly; a null ReportingPin matches
            // only a null pin. For example, with ReportingPin "1234" and pin "1234", the location
            // lists are refreshed and the method returns true.
            if ((this.ReportingPin == null && pin != null) || this.ReportingPin != pin)
            {
                return false;
            }
            RefreshLocationLists();
            return true;
        }

        public Event() : base()
        {
            if(Handler.Current != null) {
                Handler.Current.Event = this;
            }
            // Raised on every construction, even when no Handler exists to adopt the event.
            InstantClientLogic.Global.CoreEvents.OnEventLoaded(this);
        }

        public void TransferData(Event otherEvent)
        {
            TransferData(otherEvent, false);
        }
        public void TransferData(Event otherEvent, bool onlyReal)
        {
            if (otherEvent == null)
                return;

			// Order matters: _id first takes Model_id, but a non-empty otherEvent._id on the next
			// lines overwrites it.
			if (!string.IsNullOrEmpty (otherEvent.Model_id))_id = otherEvent.Model_id;
			if (!string.IsNullOrEmpty (otherEvent.id))	id = otherEvent.id;
			if (!string.IsNullOrEmpty (otherEvent._id))	_id = otherEvent._id;

            hasRefreshedAttendeesRules = otherEvent.hasRefreshedAttendeesRules;
            hasRefreshedLocations = otherEvent.hasRefreshedLocations;

            _lastSaveState = otherEvent._lastSaveState;
            // Each incoming game is looked up by its _id through the GameList indexer and updated
            // in place with TransferData, rather than replacing the list.
            if (otherEvent.Games != null)
            {
                if (Games == null)
                {
                    _games = new GameList();
                }
                foreach (Game g in otherEvent.Games)
                {
                    _games[g._id].TransferData(g, onlyReal);
                }
            }
            if (otherEvent.Attendees != null)
            {
                if (Attendees == null)
                {
                    _attendees = new GeoPositionList();

                }
                // Attendees are merged the same way, keyed by _id in the GeoPositionList.
                foreach (GeoPosition a in otherEvent.Attendees)
                {
                    _attendees[a._id].TransferData(a, onlyReal);
                }
            }
            // Sync timestamps and score properties are copied only in a full transfer. onlyReal
            // skips them so local sync progress is kept.
            if (!onlyReal)
            {


                timetableSynchLastRequestedTime = otherEvent.timetableSynchLastRequestedTime;
                resultSynchLastRequestedTime = otherEvent.resultSynchLastRequestedTime;
                posSynchLastRequestedTime = otherEvent.posSynchLastRequestedTime;
                if (otherEvent.ScoreProperties != null)
                {
                    if (ScoreProperties == null)
                    {
                        _scoreProperties = new ScorePropertyList();

                    }
                    foreach (ScoreProperty a in otherEvent.ScoreProperties)
                    {
                        ScoreProperty sp = _scoreProperties[a._id];
                        sp.TransferData(a, onlyReal);
                    }
                }
            }
            else if (otherEvent.Games != null) {
                // The empty loop forces the lazy Select to run. RefreshCalculatedPlayerProperties
                // therefore executes once for each game returned by HasChangedProvider, and its
                // bool results are discarded.
                foreach (bool result in otherEvent.Games.HasChangedProvider().Select(g => g.RefreshCalculatedPlayerProperties()))
                {

                }
            }
        }
        public void LocationFreeAll()
        {
            List<GeoPosition> locationsToFree = new List<GeoPosition>();
            foreach (GeoPosition att in Attendees)
            {
                string email = att.Email ?? "";
                // Takes up to the first two characters, uppercased. For example, "lc-3@x" gives
                // "LC" and "w" gives "W", and Math.Min keeps short emails from throwing.
                string s = email.Substring(0, Math.Min(2, email.Length)).ToUpper();
                if (s == "LC" || s == "WL")
                { 
                    // An LC or WL attendee is freed when its group has no game, or when that game
                    // is not running.
                    if(Games[att.Group, false]==null || !Games[att.Group,false].IsRunning)
                    {
                        locationsToFree.Add(att);
                    }
                }
            }
            // When nothing qualifies, freeTables and Save are skipped entirely.
            if (locationsToFree.Count==0) return;

            (new GroupHandler()).freeTables(locationsToFree.ToArray());
            Save();
        }
    }
}
