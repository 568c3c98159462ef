/*
 * Keeps string values in one static dictionary, so all instances read and write the same entries.
 */
using System.Collections.Generic;

namespace InstantClientLogic
{
    public class LocalPersistance
    {
		static Dictionary<string, string> inMemStorage = new Dictionary<string, string>();

		public static LocalPersistance Intance = new LocalPersistance();

		public virtual void Set(string key, string value)
		{
			// A repeated key replaces the old value instead of throwing.
			if (inMemStorage.ContainsKey(key))
			{
				inMemStorage[key] = value;
			}
			else
			{
				inMemStorage.Add(key, value);
			}
		}
		public virtual string Get(string key)
		{
			// Throws KeyNotFoundException for a key never Set.
			return inMemStorage[key];
		}
    }
}
