/*
 * Applies the same read rules as DeltaDriver, but scoped to a stage. Every read and write goes
 * through StageManager.Current.AppCache inside the folder named by CacheFolderName, and
 * connectivity comes from StageManager.Current. Two stages with different folder names therefore
 * keep separate copies of the same collection path. GetById also attaches the raw cached JSON to
 * its NOT_FOUND exception, so the failing data can be inspected.
 */
using System;
using InstantClientLogic.Drivers;
using InstantClientLogic.Model;

namespace InstantClientLogic.DriverStages
{
    public class StageBaseDeltaApi : StageBase
    {
        /// <summary>
        /// Folder segment passed with every cache key, so it has to be set before any read or write
        /// for them to hit the intended folder.
        /// </summary>
        public string CacheFolderName { get; set; }
        public override void WriteToCacheRemoteElementsOnly(string cacheKey, string input, bool noSecureRequired)
        {
            // Offline writes are discarded, so the stage's folder keeps its last online contents.
            if (HasInternet) StageManager.Current.AppCache.Set(CacheFolderName, cacheKey, input);
        }
        public override string ReadFromCacheRemoteElementsOnly(string cacheKey, string defaultValue, bool noSecureRequired)
        {
            // Falls back to defaultValue when the key is missing from this stage's folder.
            defaultValue = StageManager.Current.AppCache.Get(CacheFolderName, cacheKey, defaultValue);
            return defaultValue;
        }
        public override string GetAll(string collectionPath)
        {
            // The cache check looks only inside CacheFolderName, so an entry cached under another
            // stage's folder does not count.
            if (StageManager.Current.HasInternet || StageManager.Current.AppCache.ContainsKey(CacheFolderName, collectionPath))
            {

                return this.ReadFromCacheRemoteElementsOnly(collectionPath, "[]", false);
            }
            else
            {
                throw new Exception(String.Format("No Internet and no cache for {0} available.", collectionPath));
            }
        }

        public override string GetById(string collectionPath, string id, bool allowNew)
        {
            if (StageManager.Current.HasInternet || StageManager.Current.AppCache.ContainsKey(CacheFolderName, collectionPath))
            {

                string data = this.ReadFromCacheRemoteElementsOnly(collectionPath, "[]", false);

                // Matches on the "_id" property. The result list decides between found,
                // placeholder and NOT_FOUND below.
                var arrData = Helpers.DeltaHandler.Instance.getCollectionElementsByProperty(data, "_id", id);

                // One match is required. Zero or several matches are treated the same way.
                if (arrData.Count == 1)
                {
                    return arrData[0];
                }
                else if (allowNew)
                {

                    // With allowNew, a missing id yields a stub marked invalid and objWasNew. For
                    // example, id "x9" gives {"invalid":true,"objWasNew":true,"_id":"x9"}.
                    return String.Format("{{\"invalid\":true,\"objWasNew\":true,\"_id\":\"{0}\"}}", id);
                }
                else
                {
					// Carries the cached JSON that was searched in _InnerMessage, so the caller
					// can see what was searched.
					throw new DriverException("NOT_FOUND", this) {

						_InnerMessage = data
					};
                }
            }
            else
            {
                throw new Exception(String.Format("No Internet and no cache for {0} available.", collectionPath));
            }
        }

        public override string GetByKeyValue(string collectionPath, string property, object key)
        {
            if (StageManager.Current.HasInternet || StageManager.Current.AppCache.ContainsKey(CacheFolderName, collectionPath))
            {

                string data = this.ReadFromCacheRemoteElementsOnly(collectionPath, "[]", false);

                // key.ToString() is used for the comparison, so non-string keys are matched by
                // their text form.
                var arrData = Helpers.DeltaHandler.Instance.getCollectionElementsByProperty(data, property, key.ToString());

                return Helpers.DeltaHandler.Instance.compactString(arrData);
            }
            else
            {
                throw new Exception(String.Format("No Internet and no cache for {0} available.", collectionPath));
            }
        }
    }
}
