/*
 * Holds the app-wide driver, created here as a DeltaDriver, and the currently selected Event. It
 * forwards event lookups to the static Models.Event queries. HasInternet is read from the driver.
 * ResetCache deletes each folder listed in Driver.CacheFolders from local storage and blocks until
 * all deletions finish. PutCache and ClearCache work on the driver's in-memory Cache object
 * instead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using InstantClientLogic.Drivers;
using PCLStorage;

namespace InstantClientLogic.Model
{
    public class Handler
    {
        public readonly static Handler Current;
        public event eventLoaded OnEventLoaded = delegate (Event ev) { };
        
        public bool HasInternet { get { return this.Driver.HasInternet; } }
        public Handler()
        {
            this.Driver = new DeltaDriver();
            this.Event = null;
        }

        public bool WaitingForInitalSynch { get; protected set; }
        public DriverBase Driver { get; protected set; }

        public Event Event { get; set; }


        public void Reset()
        {
            // Only clears the selected event; cached data is left untouched.
            this.Event = null;
        }
        public void ResetCache()
        {

            IFolder rootFolder = FileSystem.Current.LocalStorage;
            List<Task> tasks = new List<Task>();
            foreach (var folder in Driver.CacheFolders)
            {
                
                // OpenIfExists creates the folder when missing, so DeleteAsync always has a folder
                // to act on. .Result blocks the calling thread until it is ready.
                IFolder folderToDelete = rootFolder.CreateFolderAsync(folder , CreationCollisionOption.OpenIfExists).Result;
                tasks.Add( folderToDelete.DeleteAsync() );
                
            }
            // Blocks until every deletion finishes; any failed deletion surfaces as an
            // AggregateException.
            Task.WaitAll(tasks.ToArray());

        }
        public void GetActiveEvents(eventList success, error fail)
        {
            Models.Event.GetActiveEvents(success, fail);
        }
        public void GetEventById(string id, eventLoaded success, error fail)
        {
            Models.Event.findOneByID(id, success, fail);
        }
        public void GetEventByPwd(string pwd, eventLoaded success, error fail)
        {
            // The filter delegate adds an equality condition on privatePassword and then runs the
            // filtered query. Matches go to success and errors go to fail.
            Models.Event.findOneByFilter(delegate(iEvent cEv, error err)
            {
                cEv.whereEqualTo("privatePassword", pwd);
                cEv.findFiltered(null, false, false);
            }, success, fail);
        }
        public void PutCache(List<Dictionary<string, string>> cache)
        {
            var aCache = Driver.Cache;
            // Adds each dictionary's AsyncCacheStore to the driver cache, in list order.
            cache.ForEach(element => aCache.Add(element.AsyncCacheStore));

        }
        public void ClearCache() {

            var aCache = Driver.Cache;
            aCache.Clear();
        }
    }
}
