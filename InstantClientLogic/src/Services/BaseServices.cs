/*
 * Shared HTTP plumbing for the service classes: one plain client for open endpoints, two lazily
 * built Basic-auth clients (admin and reporting), and a mapper from status codes to exceptions.
 * Each authenticated client is created on first access from the current event id and the stored
 * name and PIN, then reused. Its header keeps those values until the setter replaces the client,
 * and assigning null makes the next access rebuild it. All three clients time out after 30
 * seconds.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Newtonsoft.Json;

namespace InstantClientLogic.Services
{
    public class BaseService
    {
        protected static HttpClient client = new HttpClient
        {
            Timeout = new TimeSpan(0, 0, 30)
        };
        private static HttpClient _authenticatedClient = null;
        public static HttpClient authenticatedClient
        {
            get
            {
                if (_authenticatedClient == null)
                {
                    _authenticatedClient = new HttpClient { Timeout = new TimeSpan(0, 0, 30) };
                    var byteArray = Encoding.UTF8.GetBytes(Handler.Current.Event._id + ":" + PINHandler.LoadAdminEmail() + ":" + PINHandler.LoadAdminPIN());
                    _authenticatedClient.DefaultRequestHeaders.Authorization = new
                    AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
                }
                return _authenticatedClient;
            }
            set
            {
                _authenticatedClient = value;
            }
        }

        private static HttpClient _reportingClient = null;
        public static HttpClient reportingClient
        {
            get
            {
                if (_reportingClient == null)
                {
                    _reportingClient = new HttpClient { Timeout = new TimeSpan(0, 0, 30) };
                    var byteArray = Encoding.UTF8.GetBytes(Handler.Current.Event._id + ":" + PINHandler.LoadReportingName() + ":" + PINHandler.LoadReportingPIN());
                    _reportingClient.DefaultRequestHeaders.Authorization = new
                    AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
                }
                return _reportingClient;
            }
            set
            {
                _reportingClient = value;
            }
        }

        /// <summary>
        /// Always throws: 405 or 401 become UnauthorizedAccessException, 500 a plain Exception, and
        /// every other status a TimeoutException, so caller code after this call does not run.
        /// </summary>
        protected static void HandleResponse(HttpStatusCode responseStatusCode)
        {
            if (responseStatusCode == HttpStatusCode.MethodNotAllowed || responseStatusCode == HttpStatusCode.Unauthorized)
            {
                throw new UnauthorizedAccessException();
            }
            else if (responseStatusCode == HttpStatusCode.InternalServerError)
            {
                throw new Exception("InternalServerError");
            }
            throw new TimeoutException("Error connecting to the internet.");
        }
    }
}
