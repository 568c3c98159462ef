/*
 * Updates or deletes a match on an event with the admin Basic-auth client and returns the server's
 * updated event. The match path sits under the event id, delete appends the match id, and failures
 * throw through HandleResponse.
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
	class MatchServices : BaseService
	{
		public static async Task<iLEvent> UpdateMatch(iLEvent e, iLMatch theMatch)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.MATCH);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(theMatch),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await authenticatedClient.PutAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
			return null;
		}

		public static async Task<iLEvent> DeleteMatch(iLEvent e, iLMatch theMatch)
		{
			// Delete resolves the id against the match path, so that path needs a trailing '/' for
			// the match id to be appended rather than replace its last segment.
			Uri requestUri = new Uri(new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.MATCH), theMatch._id);
			HttpResponseMessage response = await authenticatedClient.DeleteAsync(requestUri);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
			return null;
		}
	}
}
