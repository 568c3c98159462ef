using System;
using System.Text;
using System.Resources;
using System.Reflection;

namespace InstantClientLogic.Helpers
{
    /// <summary>
    /// Helper class for using the localized resources
    /// </summary>
    public class ReX
    {
        // ResourceManager object for the localized resources
        private static ResourceManager resmgr = new ResourceManager(ResourceId, typeof(ReX).GetTypeInfo().Assembly);

        // String name for .resource file ex:  project.Resources
        private const String ResourceId = "InstantClientLogic.LocalizationResources.instantAppText";

        /// <summary>
        /// A helper method that returns a localized string for the given key
        /// </summary>
        /// <param name="resourceKey">a key name</param>
        /// <returns>a localized version of the given key</returns>
        public static String Get(String resourceKey)
        {
            // Ask the resource manager for the string value.
            String value = resmgr.GetString(resourceKey);
            
            //Need a fallback in case there is no key in the default resx
            if(value == null)
                value = resourceKey;

            // Never null: a key missing from the resources is returned unchanged, so callers see
            // the raw key instead of an empty string.
            return value;
        }

        /// <summary>
        /// A helper method that formats the localized string for the given key with the given parameters
        /// </summary>
        /// <param name="resourceKey">a key name</param>
        /// <param name="parameters">the values to insert into the localized string</param>
        /// <returns>the formatted localized version of the given key</returns>
        public static String Format(string resourceKey, params object[] parameters)
        {     
            // The localized text is the format pattern, so a placeholder index beyond the supplied
            // parameters, or a stray brace, throws FormatException. A missing key becomes the
            // pattern itself. Numbers and dates are formatted with the current culture.
            return string.Format(Get(resourceKey), parameters);
        }
    } 
}
