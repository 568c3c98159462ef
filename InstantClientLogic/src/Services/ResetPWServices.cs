/*
 * Sends the whole event as JSON to the reset path under the event, using the reporting credentials
 * rather than the admin ones, and returns nothing on success.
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
	public class ResetPWServices : BaseService
	{
		public static async Task Reset(iLEvent e)
		{
			Uri requestUri = new Uri(new Uri(Configuration.GetBaseUrl(e.ServiceURL), e._id + "/"), Configuration.RESETPW);
			StringContent content = new StringContent(
				JsonConvert.SerializeObject(e),
				Encoding.UTF8, "application/json");
			HttpResponseMessage response = await reportingClient.PutAsync(requestUri, content);
			if (response.IsSuccessStatusCode)
			{
				// 205 Reset Content counts as success to HttpClient, so it is picked out here and
				// raised as InvalidOperationException.
				if (response.StatusCode == HttpStatusCode.ResetContent)
					throw new InvalidOperationException();
				return;
			}

			HandleResponse(response.StatusCode);
		}
	}
}
