/*
 * Keeps one PIN per event in the Xamarin.Forms application Properties dictionary, under a key
 * built from the current event's EventID. It reports reporting or admin access as unlocked when
 * that stored PIN equals the event's ReportingPin or AdminPin. Every member reads
 * Handler.Current.Event, so an event must be selected first.
 */
using System;
using Xamarin.Forms;

namespace InstantClientLogic.Helpers
{
    public class PINHandler
    {
        public static void StoreReportingPIN(string pin)
        {
            // Null is stored as "", so later reads always find a string under the key.
            if (pin == null) pin = "";
            App.Current.Properties[ReportingPINKey] = pin;
        }
        public static string GetReportingPIN()
        {
            object o = null;
            if (!App.Current.Properties.TryGetValue(ReportingPINKey, out o))
            {
                // On the first read for an event, the key is seeded with "" so that later reads
                // find it.
                StoreReportingPIN(null);
                return "";
            }
            else
            {
                // The stored object is cast to string, so anything else stored under this key
                // throws InvalidCastException.
                return (string)o;
            }

        }

        public static bool IsReportingUnlocked { get { 
                // The empty-string check stops an empty stored PIN from unlocking an event whose
                // ReportingPin is also empty.
                return GetReportingPIN() == InstantClientLogic.Model.Handler.Current.Event.ReportingPin 
                    && !String.IsNullOrEmpty(GetReportingPIN());
            } 
        }
        public static bool IsAdminUnlocked
        {
            get
            {
                // Compares the same stored PIN against AdminPin, so one stored value can unlock
                // reporting, admin, or both.
                return GetReportingPIN() == InstantClientLogic.Model.Handler.Current.Event.AdminPin
                    && !String.IsNullOrEmpty(GetReportingPIN());
            }
        }
        /// <summary>
        /// Example: EventID "e7" gives the key "x_ReportingPin_e7", so switching events switches
        /// which PIN is read.
        /// </summary>
        protected static string ReportingPINKey { get { return "x_ReportingPin_" + InstantClientLogic.Model.Handler.Current.Event.EventID; } }
    }
}
