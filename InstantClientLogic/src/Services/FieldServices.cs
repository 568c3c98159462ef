/*
 * Adds, changes and removes a field on an event through the admin Basic-auth client, each time
 * getting the whole updated event back via CreateEventFromResponse. URLs are built from the
 * event's ServiceURL, then the event id with a trailing '/', then the field path, so the field
 * path nests under the event. Delete appends the field id as one more segment.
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
	public class FieldServices : BaseService
	{
		public static async Task<iLEvent> CreateField(iLEvent e, iLField newField)
		{
			// The URL takes the form base + "ev1/" + field path; without the '/' after the id,
			// resolving the field path would replace the id segment.
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.FIELD);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(newField),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await authenticatedClient.PostAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			// Throws for every status, so the null below is not returned in practice.
			HandleResponse(response.StatusCode);
			return null;
		}

		public static async Task<iLEvent> UpdateField(iLEvent e, iLField theField)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.FIELD);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(theField),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await authenticatedClient.PutAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
			return null;
		}

		public static async Task<iLEvent> DeleteField(iLEvent e, iLField theField)
		{
			Uri requestUri = new Uri(new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.FIELD), theField._id);
			HttpResponseMessage response = await authenticatedClient.DeleteAsync(requestUri);
			if (response.IsSuccessStatusCode)
				return await EventServices.CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
            return null;
		}
	}
}
