/*
 * Posts startup info to the data API with the plain client and returns the parsed StartupMsg. A
 * failure status returns null instead of throwing, while send or parse errors still propagate.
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
    public class StartupInfoServices : BaseService
    {
        public static async Task<StartupMsg> StartupInfo(StartupInfo info)
        {
            // Interpolation converts DataApiPath to its string form for GetBaseUrl.
            Uri requestUri = new Uri(Configuration.GetBaseUrl($"{Configuration.DataApiPath}"), Configuration.STARTUPINFO);
            var content = new StringContent(
                JsonConvert.SerializeObject(info),
                Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(requestUri, content);
            if (response.IsSuccessStatusCode)
                return JsonConvert.DeserializeObject<StartupMsg>(await response.Content.ReadAsStringAsync());
            return null;
        }
    }
}
