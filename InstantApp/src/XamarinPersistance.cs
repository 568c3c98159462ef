using Xamarin.Forms;
using InstantClientLogic;

namespace InstantApp
{
    /// <summary>
    /// Local persistance implementation that uses the persistance mechanism
    /// provided by Xamarin.Forms.
    /// </summary>
    public class XamarinPersistance : LocalPersistance
    {
        /// <summary>
        /// Set the property under the specified key.
        /// </summary>
        public override void Set(string key, string value)
        {
            Application.Current.Properties[key] = value;
            // Persists the properties dictionary so the value survives an app restart; the task is
            // not awaited, so Set returns before saving completes.
            Application.Current.SavePropertiesAsync();
        }

        /// <summary>
        /// Retrieve the property value or null for the specified key, if it does not exist.
        /// </summary>
        public override string Get(string key)
        {
            // A key whose stored value is not a string also yields null, through the as cast.
            if (Application.Current.Properties.ContainsKey (key))
                return Application.Current.Properties[key] as string;
            else
                return null;
        }
    }
} 
