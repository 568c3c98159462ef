/*
 * Stores and reads admin and reporting credentials in LocalPersistance, and tracks whether admin
 * access is unlocked. Emails and names use fixed keys, but PINs use keys prefixed with the current
 * event's _id, so Handler.Current.Event must be set before any PIN call. Storing an admin value
 * clears BaseService.authenticatedClient, and storing a reporting value clears reportingClient.
 * Admin unlock state is cached after the first validation.
 */
using System;
using System.Threading.Tasks;
using InstantClientLogic.LocalizationResources;
using InstantClientLogic.Model;
using InstantClientLogic.Services;

namespace InstantClientLogic.Helpers
{
    public class PINHandler
    {
        public static void StoreAdminEmail(string email)
        {
            BaseService.authenticatedClient = null;
            LocalPersistance.Intance.Set(_key_adm_name, email);
        }

        public static void StoreAdminPIN(string pin)
        {
            BaseService.authenticatedClient = null;
            // For an event whose _id is "abc", the key becomes "abc_ADM_PHONE", so each event
            // keeps its own PIN.
            LocalPersistance.Intance.Set(Handler.Current.Event._id + _key_adm_pin, pin);
        }

        public static string LoadAdminEmail()
        {
            return LocalPersistance.Intance.Get(_key_adm_name);
        }

        public static string LoadAdminPIN()
        {
            return LocalPersistance.Intance.Get(Handler.Current.Event._id + _key_adm_pin);
        }

        public static bool IsAdminUnlocked
        {

            get {
                // A null cache means admin access has not been checked yet, so the first read runs
                // UnlockAdmin, which blocks.
                if (_IsAdminUnlocked != null)
                {
                    return (bool)_IsAdminUnlocked ;
                }
                else
                {
                    return UnlockAdmin();
                }   
            }

            set
            {
                // The cache is never reset to null, so once it is set, later reads do not validate
                // again.
                _IsAdminUnlocked = value;
            }

        }

        public static bool UnlockAdmin()
        {
            
            try
            {
                // Wait blocks the calling thread until Validate finishes. Any exception thrown by
                // Validate is caught below and marks admin access as locked. The returned value is
                // ignored: success means only that no exception was thrown.
                Task.Run(async () =>
                {
                    return await AuthServices.Validate(Handler.Current.Event).ConfigureAwait(false);
                }).Wait();
                _IsAdminUnlocked = true;
                return true;
            }
            catch(Exception ex)
            {
                _IsAdminUnlocked = false;
                return false;
            }
        }

        public static void StoreReportingName(string email)
        {
            BaseService.reportingClient = null;
            LocalPersistance.Intance.Set(_key_report_name, email);
        }

        public static void StoreReportingPIN(string pin)
        {
            BaseService.reportingClient = null;
            LocalPersistance.Intance.Set(Handler.Current.Event._id + _key_report_pin, pin);
        }

        public static string LoadReportingName()
        {
            return LocalPersistance.Intance.Get(_key_report_name);
        }

        public static string LoadReportingPIN()
        {
            return LocalPersistance.Intance.Get(Handler.Current.Event._id + _key_report_pin);
        }

        
        public static bool IsReportingUnlocked
        {
            get
            {
                try
                {
                    
                    LoadReportingPIN();
                    // Reporting counts as unlocked only when the event's PinResults equals the
                    // stored reporting PIN, compared by string value. The check is not cached.
                    if (Handler.Current.Event.PinResults == LoadReportingPIN())
                        return true;
                    else
                        return false;
                }
                catch (ArgumentNullException)
                {
                    // Only an ArgumentNullException is treated as locked; any other exception
                    // propagates.
                    return false;
                }
            }
        }

        private static string _key_report_pin = "_RP_PHONE";
        private static string _key_report_name = "_RP_NAME";
        private static string _key_adm_pin = "_ADM_PHONE";
        private static string _key_adm_name = "_ADM_NAME";

        private static bool? _IsAdminUnlocked = null;
    }
}
