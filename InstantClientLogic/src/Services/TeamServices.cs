/*
 * Creates, updates and deletes a team on an event through the admin Basic-auth client. Each call
 * returns the updated event that CreateEventFromResponse parses from the reply. Create posts the
 * team JSON and update puts it to the team path under the event id, while delete adds the team id
 * to that path. Every failure status throws through HandleResponse.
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
	class TeamServices : BaseService
	{
		public static async Task<iLEvent> CreateTeam(iLEvent e, iLTeam newTeam)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.TEAM);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(newTeam),
				Encoding.UTF8, "application/json");
			// Post creates the team; UpdateTeam sends the same kind of body with Put to the same
			// URL.
			HttpResponseMessage response = await authenticatedClient.PostAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
			return null;
		}

		public static async Task<iLEvent> UpdateTeam(iLEvent e, iLTeam team)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.TEAM);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(team),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await authenticatedClient.PutAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
			return null;
		}

		public static async Task<iLEvent> DeleteTeam(iLEvent e, iLTeam team)
		{
			// Three-level resolve, for example base + "ev1/" + team path + team id; the team path
			// needs a trailing '/' to keep its last segment.
			Uri requestUri = new Uri(new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.TEAM), team._id);
			HttpResponseMessage response = await authenticatedClient.DeleteAsync(requestUri);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
            return null;
		}
	}
}
