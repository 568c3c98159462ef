/*
 * Reads an event's stats with the plain client and writes them back with the admin Basic-auth
 * client, both at the stat path under the event id on the given server.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Newtonsoft.Json;

namespace InstantClientLogic.Services
{
	public class StatServices : BaseService
	{
		public static async Task<iLStat> GetStat(string EventId, string eventUrl)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(eventUrl), EventId + "/"), Configuration.STAT);
			HttpResponseMessage response = await client.GetAsync(requestUri);
			if (response.IsSuccessStatusCode)
			{
				return JsonConvert.DeserializeObject<iLStat>(
					await response.Content.ReadAsStringAsync());
			}
			// Any failure status on read becomes TaskCanceledException, with no distinction
			// between auth and network errors.
			throw new TaskCanceledException("Unknown Service Error");
		}

		public static async Task UpdateStats(string EventId, iLStat[] s, string eventUrl)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(eventUrl), EventId + "/"), Configuration.STAT);
			// The stats go up as a JSON array, while GetStat reads back a single iLStat.
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(s),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await authenticatedClient.PutAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
			{
				return;
			}

			HandleResponse(response.StatusCode);
		}
	}
}
