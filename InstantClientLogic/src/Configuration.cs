/*
 * Static settings for reaching the data API: list and date formats, a base URI that testing mode
 * points at a local host, a reload interval, display separators and relative path segments.
 */
using System;

namespace InstantClientLogic
{
	public class Configuration
	{
		#region Constants
		public const char SPLITCHAR = ',';
		public const string LISTSPLITTER = ";";
		public const string DATE_FORMAT = "dd-MMM-yy";
		#endregion
		#region Testing:
		public static bool IsTesting { get; set; } = false;
		public static Uri DataApiPath = new Uri(@"https://data.leaguehost.example/api/");

		public static Uri DataApiPathLocalhost = new Uri(@"http://devhost.example:8088/api/");

		/// <summary>
		/// Use the local test URL instead of the public data API
		/// </summary>
		public static void SetTestingMode()
		{
			if (System.Diagnostics.Debugger.IsAttached)
				System.Diagnostics.Debugger.Break();
			// Overwrites the shared base URI, so every later GetBaseUrl call uses the local host
			// instead.
			DataApiPath = DataApiPathLocalhost;
			IsTesting = true;
		}
		#endregion

		public static Uri GetBaseUrl(string eventUrl)
		{
			// Falls back to DataApiPath when eventUrl is null or empty, and always while testing;
			// otherwise eventUrl must parse as an absolute URI or the Uri constructor throws.
			return new Uri(string.IsNullOrEmpty(eventUrl) | IsTesting ? $"{DataApiPath}" : eventUrl);
		}
		public static int RELOAD_TIME = 10000;
		public static string SEPERATOR = " • ";
		public static string MATCH_SEPERATOR = " : ";

		public static string EVENT = "event/";

		public static string STARTUPINFO = "startupinfo/";

		public static string FIELD = "e/field/";
		public static string TOURNAMENT = "e/tournament/";
		public static string MATCH = "e/match/";
		public static string RESULT = "e/result/";
		public static string TEAM = "e/team/";
		public static string STAT = "e/stat/";
		public static string AUTH = "auth/";
		public static string RESETPW = "e/resetpw/";

	}
}
