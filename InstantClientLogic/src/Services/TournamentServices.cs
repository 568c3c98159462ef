/*
 * Creates, updates and deletes a tournament on an event using the admin Basic-auth client. Create
 * posts and update puts the tournament JSON to the tournament path under the event id, and delete
 * appends the tournament id. Successful replies are parsed into the updated event by
 * CreateEventFromResponse, and failure statuses throw through HandleResponse.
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
	class TournamentServices : BaseService
	{
		public static async Task<iLEvent> CreateTournament(iLEvent e, iLTournament theTour)
		{
			// The URL is the base, then "<event id>/", then the tournament path; the slash after
			// the id keeps it from being replaced when the path is resolved.
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.TOURNAMENT);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(theTour),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await authenticatedClient.PostAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
			return null;
		}

		public static async Task<iLEvent> UpdateTournament(iLEvent e, iLTournament theTour)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.TOURNAMENT);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(theTour),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await authenticatedClient.PutAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
			return null;
		}

		public static async Task<iLEvent> DeleteTournament(iLEvent e, iLTournament theTour)
		{
			Uri requestUri = new Uri(new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.TOURNAMENT), theTour._id);
			HttpResponseMessage response = await authenticatedClient.DeleteAsync(requestUri);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			// HandleResponse throws for every status, so callers see an exception, not this null.
			HandleResponse(response.StatusCode);
			return null;
		}
	}
}
