/*
 * Posts a new result under the event with the reporting Basic-auth client and returns the updated
 * event from the response.
 */
using System;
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
	public class ResultServices : BaseService
	{
		public static async Task<iLEvent> AddResult(iLEvent e, iLResult newResult)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.RESULT);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(newResult),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await reportingClient.PostAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
			{
				// A 205 reply is a success status, yet it is turned into InvalidOperationException
				// instead of being parsed as an event; other failures throw via HandleResponse.
				if (response.StatusCode == HttpStatusCode.ResetContent)
					throw new InvalidOperationException();
				return await EventServices.CreateEventFromResponse(response);
			}

			HandleResponse(response.StatusCode);
			return null;
		}
	}
}
