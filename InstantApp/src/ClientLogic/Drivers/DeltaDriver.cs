/*
 * Serves collection reads for the default driver from its Cache object, keyed by collection path,
 * and leaves JSON filtering to DeltaHandler. The constructor reads the base URL and the
 * "deltaDriverCached" library setting. When that setting converts to true, it adds the "delta"
 * folder to CacheFolders, which Handler.ResetCache deletes. Writes reach the cache only while
 * HasInternet is true, but reads always consult it. Each Get method first requires connectivity or
 * an existing cache entry, then reads the cached JSON with "[]" as the default and filters it.
 */
using System;
using System.Net.Http;
using InstantClientLogic.Helpers;
using Microsoft.AppCenter.Crashes;

namespace InstantClientLogic.Drivers
{
    public class DeltaDriver : DriverBase
    {

        public DeltaDriver() : base()
        {
            BaseUrl = this.ReadAppSetting("BaseUrl");
            this.LoginCredential = this.ReadLibSetting("deltaDriverCached");
            // Convert.ToBoolean accepts "True"/"False" in any case and returns false for null. Any
            // other text throws FormatException inside the constructor.
            if (Convert.ToBoolean(this.LoginCredential)) CacheFolders.Add("delta");
        }
        public override void WriteToCacheRemoteElementsOnly(string cacheKey, string input, bool noSecureRequired)
        {
            // While offline the write is dropped without notice, so a cached key only ever holds
            // data written while connected.
            if (HasInternet) Cache.Set(cacheKey, input);
        }
        public override string ReadFromCacheRemoteElementsOnly(string cacheKey, string defaultValue, bool noSecureRequired)
        {
            defaultValue = Cache.Get(cacheKey, defaultValue);
            return defaultValue;
        }
       

        public override string GetAll(string collectionPath)
        {
            // Online with no cached entry still passes the check, and the read then returns the
            // "[]" default rather than throwing.
            if (this.HasInternet || this.Cache.ContainsKey(collectionPath))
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
            if (this.HasInternet || this.Cache.ContainsKey(collectionPath))
            {

                string data = this.ReadFromCacheRemoteElementsOnly(collectionPath, "[]", false);

                // Filters the cached JSON array down to the elements whose "_id" property equals
                // id.
                var arrData = Helpers.DeltaHandler.Instance.getCollectionElementsByProperty(data, "_id", id);

                // Only exactly one match is returned as found. Zero matches, or duplicates of the
                // same _id, fall through to the placeholder or to NOT_FOUND.
                if (arrData.Count == 1)
                {
                    return arrData[0];
                }
                else if (allowNew)
                {

                    // Placeholder JSON for a new object; for example, id "a1" gives
                    // {"invalid":true,"objWasNew":true,"_id":"a1"}. The id is inserted as-is,
                    // without escaping.
                    return String.Format("{{\"invalid\":true,\"objWasNew\":true,\"_id\":\"{0}\"}}", id);
                }
                else
                {
                    throw new DriverException("NOT_FOUND", this);
                }
            }
            else
            {
                throw new Exception(String.Format("No Internet and no cache for {0} available.", collectionPath));
            }
        }

        public override string GetByKeyValue(string collectionPath, string property, object key)
        {
            if (this.HasInternet || this.Cache.ContainsKey(collectionPath))
            {

                string data = this.ReadFromCacheRemoteElementsOnly(collectionPath, "[]", false);

                // The key is compared through its ToString form, so a null key throws
                // NullReferenceException here.
                var arrData = Helpers.DeltaHandler.Instance.getCollectionElementsByProperty(data, property, key.ToString());

                // compactString turns the list of matching elements into the single string
                // returned to the caller.
                return Helpers.DeltaHandler.Instance.compactString(arrData);
            }
            else
            {
                throw new Exception(String.Format("No Internet and no cache for {0} available.", collectionPath));
            }
        }

        /// <summary>
        /// Hides DriverBase.Current with a cast. This throws InvalidCastException when the current
        /// driver is a different DriverBase subtype.
        /// </summary>
        public new static DeltaDriver Current { get { return (DeltaDriver)DriverBase.Current; } }
    }
}
