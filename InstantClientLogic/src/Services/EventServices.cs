/*
 * Reads, creates, updates and deletes whole events. Listing, single-event reads and creation use
 * the plain client, while update and delete go through the admin Basic-auth client against the
 * event's own ServiceURL. Successful writes return the server's copy of the event through
 * CreateEventFromResponse, which the other service classes reuse for their responses too. Error
 * statuses become UnauthorizedAccessException, TimeoutException or TaskCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Newtonsoft.Json;

namespace InstantClientLogic.Services
{
	public class EventServices : BaseService
	{
		public static async Task<List<iLEventShort>> GetShortEvents()
		{
			try
			{
				Uri requestUri = new Uri(Configuration.DataApiPath, Configuration.EVENT);
				HttpResponseMessage response = await client.GetAsync(requestUri);
				if (response.IsSuccessStatusCode)
					return JsonConvert.DeserializeObject<List<iLEventShort>>(
					await response.Content.ReadAsStringAsync());
				if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
				{
					throw new UnauthorizedAccessException();
				}
                System.Diagnostics.Debugger.Break();
                throw new TimeoutException("Error connecting to the internet.");
			} catch (Exception e)
			{
				// Lets the two exceptions thrown above pass unchanged; any other failure, such as
				// a send error or bad JSON, is wrapped in a TaskCanceledException with the cause
				// inside.
				if (e is UnauthorizedAccessException || e is TimeoutException)
					throw;
				System.Diagnostics.Debugger.Break();
				throw new TaskCanceledException("Unknown Service Error", e);
			}
		}

		public static async Task<iLEvent> GetEvent(string EventId, string eventUrl, string type = "app")
		{
			// The id is resolved relative to the event path, so that path needs a trailing '/' or
			// its last segment is replaced by the id.
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(eventUrl), Configuration.EVENT), EventId);
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUri);
			// Adds a header named after type with the value "1", which is "app: 1" by default.
			request.Headers.Add(type, "1");
			HttpResponseMessage response = await client.SendAsync(request);
			if (response.IsSuccessStatusCode)
			{
				iLEvent e = JsonConvert.DeserializeObject<iLEvent>(
					await response.Content.ReadAsStringAsync());
				if (e != null)
				{
					e.SetParentOnSubNodes();
				}
				return e;
			}
			// 404, 408 and 504 are all reported as a connectivity TimeoutException.
			if (response.StatusCode == HttpStatusCode.NotFound || response.StatusCode == HttpStatusCode.RequestTimeout || response.StatusCode == HttpStatusCode.GatewayTimeout)
			{
                System.Diagnostics.Debugger.Break();
                throw new TimeoutException("Error connecting to the internet.");
			} 

			if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
			{
				throw new UnauthorizedAccessException();
			}
            System.Diagnostics.Debugger.Break();
            throw new TaskCanceledException("Unknown Service Error");
		}

		public static async Task<iLEvent> CreateEvent(iLEvent theEvent)
		{
            // New events go to the default data API with the unauthenticated client, not to a
            // per-event ServiceURL.
            Uri requestUri = new Uri(Configuration.DataApiPath, Configuration.EVENT);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(theEvent),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await client.PostAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await CreateEventFromResponse(response);

			if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
			{
				throw new UnauthorizedAccessException();
			}
            System.Diagnostics.Debugger.Break();
            throw new TimeoutException("Error connecting to the internet.");
		}

		public static async Task<iLEvent> CreateEventFromResponse(HttpResponseMessage response)
		{
			// Expects the body to hold a serialized event, then calls SetParentOnSubNodes on it,
			// as GetEvent does.
			iLEvent e = JsonConvert.DeserializeObject<iLEvent>(
				await response.Content.ReadAsStringAsync());
			e.SetParentOnSubNodes();
			return e;
		}

		public static async Task<iLEvent> UpdateEvent(string EventId, iLEvent e)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), Configuration.EVENT), EventId);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(e),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await authenticatedClient.PutAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
				return await CreateEventFromResponse(response);

			HandleResponse(response.StatusCode);
			// HandleResponse throws for every status, so a failure surfaces as an exception rather
			// than this null.
			return null;
		}

		public static async Task DeleteEvent(string EventId, iLEvent e)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), Configuration.EVENT), EventId);
			HttpResponseMessage response = await authenticatedClient.DeleteAsync(requestUri);
			if (response.IsSuccessStatusCode)
			{
				// Success only produces a user notification; nothing is returned.
				NotificationCenter.ShowMessage("Deleted", e.Name + " has been deleted");
			}
			else
				HandleResponse(response.StatusCode);

		}
    }
}
