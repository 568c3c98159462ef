using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using InstantClientLogic.Services;

namespace InstantClientLogic.Model
{
    /// <summary>
    /// The app's state (the open event and what is selected in it) and its calls to the data services.
    /// </summary>
    public class Handler : INotifyPropertyChanged
    {
        public const string EVENT_KEY = "EVENT_KEY";

        /// <summary>
        /// One shared instance for the whole app.
        /// </summary>
        public static Handler Current { get; } = new Handler();

        private iLEvent _event;
        private iLTeam _team;
        private iLTournament _tournament;
        private iLField _field;

        /// <summary>
        /// Raised whenever Event is replaced.
        /// </summary>
        public event Action EventChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public iLEvent Event
        {
            get { return _event; }
            // Both notifications fire on every set, even when the same event is assigned again.
            set
            {
                _event = value;
                OnPropertyChanged("Event");
                EventChanged?.Invoke();
            }
        }
        public iLTeam Team
        {
            get { return _team; }
            set { _team = value; OnPropertyChanged("Team"); }
        }
        /// <summary>
        /// The selected tournament, else the event's first.
        /// </summary>
        public iLTournament Tournament
        {
            // Setting null falls back to the event's first tournament, or to null when the event
            // or its list is missing.
            get { return _tournament ?? Event?.Tournaments?.FirstOrDefault(); }
            set { _tournament = value; OnPropertyChanged("Tournament"); }
        }
        public iLField Field
        {
            get { return _field; }
            set { _field = value; OnPropertyChanged("Field"); }
        }

        public List<iLEventShort> EventsShort { get; set; } = new List<iLEventShort>();

        /// <summary>
        /// ServerCreatedTime of the newest result that has been notified.
        /// </summary>
        public DateTime LatestResultDateTime { get; set; }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Replaces the event, points the selections at the new objects and remembers the event id.
        /// </summary>
        private void SetEvent(iLEvent e)
        {
            // The new event holds new objects, so the selected team, tournament and field are
            // looked up again by id. A null event clears Event but keeps the selections and the
            // stored id.
            if (e != null)
            {
                // Done before anything reads the new event, so its sub-nodes have their parents
                // set.
                e.SetParentOnSubNodes();
                if (_team != null)
                    _team = e.GetTeamWithId(_team._id);
                if (_tournament != null)
                    _tournament = e.GetTournamentWithId(_tournament._id);
                if (_field != null)
                    _field = e.GetFieldWithId(_field._id);
                // Lets LoadEvent reopen this event on the next start.
                LocalPersistance.Intance.Set(EVENT_KEY, e._id);
            }
            Event = e;
        }

        /// <summary>
        /// Reopens the event that was open last time.
        /// </summary>
        public async Task LoadEvent()
        {
            string id = null;
            try
            {
                id = LocalPersistance.Intance.Get(EVENT_KEY);
            }
            catch (KeyNotFoundException) { }
            // No stored id means no event: Event is null and nothing is fetched.
            if (string.IsNullOrEmpty(id))
            {
                Event = null;
                return;
            }
            await GetEventAsync(id, null, "app").ConfigureAwait(false);
        }

        public async Task LoadEvents()
        {
            EventsShort = await EventServices.GetShortEvents().ConfigureAwait(false);
        }

        public void GetEvent(string id)
        {
            GetEvent(id, null);
        }

        /// <summary>
        /// Opens an event and waits for it, without needing the calling thread.
        /// </summary>
        public void GetEvent(string id, string url)
        {
            // Run on the thread pool so the blocking Wait does not need the calling thread's
            // context.
            Task.Run(async () => await GetEventAsync(id, url, "app").ConfigureAwait(false)).Wait();
        }

        /// <summary>
        /// Opens an event, Event is null when it could not be read.
        /// </summary>
        public async Task GetEventAsync(string id, string url, string type)
        {
            // Any load failure is swallowed and leaves e null, so SetEvent clears Event.
            iLEvent e = null;
            try
            {
                e = await EventServices.GetEvent(id, url, type).ConfigureAwait(false);
            }
            catch (Exception) { }
            SetEvent(e);
        }

        public async Task ReLoad()
        {
            // An event must be open. The result is applied only if the same event is still open
            // after the fetch, so a reload never overwrites an event opened meanwhile.
            var e = Event;
            var fresh = await EventServices.GetEvent(e._id, e.ServiceURL).ConfigureAwait(false);
            if (Event == e)
                SetEvent(fresh);
        }

        public iLStat GetStat(string eventId, string url)
        {
            // Blocks the caller, and exceptions come out wrapped in AggregateException.
            return Task.Run(async () => await StatServices.GetStat(eventId, url).ConfigureAwait(false)).Result;
        }

        public async Task CreateEvent(iLEvent e)
        {
            // Every change replaces the whole event with the copy the service returns, through
            // SetEvent.
            SetEvent(await EventServices.CreateEvent(e).ConfigureAwait(false));
        }

        public async Task UpdateEvent(iLEvent e)
        {
            SetEvent(await EventServices.UpdateEvent(e._id, e).ConfigureAwait(false));
        }

        public async Task DeleteEvent(iLEvent e)
        {
            await EventServices.DeleteEvent(e._id, e).ConfigureAwait(false);
            // The stored id is set to null so the deleted event is not reopened on the next start.
            LocalPersistance.Intance.Set(EVENT_KEY, null);
            Event = null;
        }

        public async Task CreateField(iLField f)
        {
            var e = await FieldServices.CreateField(Event, f).ConfigureAwait(false);
            // The new field's id is taken from the last field of the returned event, so the
            // service must append it last.
            f._id = e.Fields.Last()._id;
            SetEvent(e);
        }

        public async Task UpdateField(iLField f)
        {
            SetEvent(await FieldServices.UpdateField(Event, f).ConfigureAwait(false));
        }

        public async Task DeleteField(iLField f)
        {
            SetEvent(await FieldServices.DeleteField(Event, f).ConfigureAwait(false));
        }

        public async Task CreateTeam(iLTeam t)
        {
            SetEvent(await TeamServices.CreateTeam(Event, t).ConfigureAwait(false));
        }

        public async Task UpdateTeam(iLTeam t)
        {
            SetEvent(await TeamServices.UpdateTeam(Event, t).ConfigureAwait(false));
        }

        public async Task DeleteTeam(iLTeam t)
        {
            SetEvent(await TeamServices.DeleteTeam(Event, t).ConfigureAwait(false));
        }

        public async Task CreateTournment(iLTournament t)
        {
            var e = await TournamentServices.CreateTournament(Event, t).ConfigureAwait(false);
            // Same rule as CreateField: the new tournament must be last in the returned event.
            t._id = e.Tournaments.Last()._id;
            SetEvent(e);
        }

        public async Task UpdateTournment(iLTournament t)
        {
            SetEvent(await TournamentServices.UpdateTournament(Event, t).ConfigureAwait(false));
        }

        public async Task DeleteTournment(iLTournament t)
        {
            SetEvent(await TournamentServices.DeleteTournament(Event, t).ConfigureAwait(false));
        }

        public async Task UpdateMatch(iLMatch m)
        {
            SetEvent(await MatchServices.UpdateMatch(Event, m).ConfigureAwait(false));
        }

        public async Task DeleteMatch(iLMatch m)
        {
            SetEvent(await MatchServices.DeleteMatch(Event, m).ConfigureAwait(false));
        }

        public async Task AddResult(iLResult r)
        {
            SetEvent(await ResultServices.AddResult(Event, r).ConfigureAwait(false));
        }
    }
}
