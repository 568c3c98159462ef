/*
 * Mirrors Handler for the stage-based setup. It holds the selected Event and forwards event
 * queries to Models.Event, but owns no driver and takes connectivity from StageManager.
 * HasInternet is false while StageManager.standardStages is null or empty, and otherwise asks
 * StageManager.Current.
 */
using System;
using InstantClientLogic.DriverStages;

namespace InstantClientLogic.Model
{
    public class Stages
    { 
        public readonly static Stages Current;
        
        public bool HasInternet { get {
				// Checks for stages first, so StageManager.Current is only consulted once at least
				// one standard stage exists.
				if(StageManager.standardStages == null || StageManager.standardStages.Count == 0) return false;
				return StageManager.Current.HasInternet;
			} }
        public Stages()
        {

            this.Event = null;
        }

        public bool WaitingForInitalSynch { get; protected set; }
     

        public Event Event { get; set; }

    
        public void Reset()
        {
            this.Event = null;
        }
    
        public void GetActiveEvents(eventList success, error fail)
        {
			// Reports "Handler Driver Issue" through the fail callback when no StageManager
			// exists. GetEventById and GetEventByPwd do not perform this check.
			if(StageManager.Current == null) {fail(new Exception("Handler Driver Issue")); return;};
            Models.Event.GetActiveEvents(success, fail);
        }
        public void GetEventById(string id, eventLoaded success, error fail)
        {
            Models.Event.findOneByID(id, success, fail);
        }
        public void GetEventByPwd(string pwd, eventLoaded success, error fail)
        {
            Models.Event.findOneByFilter(delegate(iEvent cEv, error err)
            {
                cEv.whereEqualTo("privatePassword", pwd);
                cEv.findFiltered(null, false, false);
            }, success, fail);
        }

      
    }
}
