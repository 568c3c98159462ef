/*
 * Checks the stored admin credentials for an event by sending a GET to the auth path plus the
 * event id with the cached Basic-auth client. Success yields true, and any failure status goes to
 * HandleResponse, which throws.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Newtonsoft.Json;

namespace InstantClientLogic.Services
{
    public class AuthServices : BaseService
    {
        public static async Task<bool> Validate(iLEvent e)
        {
            Uri requestUri = new Uri(new Uri(Configuration.DataApiPath, Configuration.AUTH), e._id);
            HttpResponseMessage response = await authenticatedClient.GetAsync(requestUri);
            if (response.IsSuccessStatusCode)
                return true;

            HandleResponse(response.StatusCode);
            return false;
        }
    }
}
