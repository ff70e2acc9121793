/*
 * Reports a site's system versions and live data to an HTTP API and reads back its configured log
 * level, using one HttpClient per instance. The constructor fixes the base URL from the API_URL
 * app setting and adds the ApiKey and JSON Accept headers once, so every request carries them.
 * Each call appends a path under bowlingcenters/<uuid> to that base URL. When a call fails it
 * cancels the requests pending on the shared client and returns a fallback value.
 */
using NLog;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace Quatetro.Bradevo.Common.Utils
{
    public class APIManager
    {
        private static readonly ILogger Logger = Utils.Logger.Default;
        private readonly HttpClient _client;
        private string _apiURL;

        public APIManager()
        {
            // Path pieces are appended to this value without a separator, so the setting has to
            // end with a slash for bowlingcenters/<uuid> to land in the right place.
            _apiURL = System.Configuration.ConfigurationManager.AppSettings["API_URL"];
            _client = new HttpClient();
            _client.DefaultRequestHeaders.Add("ApiKey", Globals.API_KEY);
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public async Task<bool> UpdateSystemInfo(string uuid, string key, string agentVersion, string systemVersion, string OSVersion)
        {
            try {

                string url = _apiURL + "bowlingcenters/" + uuid;

                // Doubled braces are literal braces for String.Format: {0} is the key, {1} the
                // agent version, {2} the system version and {3} the OS version. The values are
                // inserted as-is, so they must not contain quotes or backslashes if the body is to
                // stay valid JSON.
                string payloadFormat = "{{\"key\":\"{0}\",\"changeset\":{{\"scoringSystem\":\"bradevo_sync\",\"operatingSystem\":\"{3}\",\"scoringSystemVersion\":\"{2}\",\"agent\":\"{1}\"}}}}";
                string jsonPayload = String.Format(payloadFormat, key, agentVersion, systemVersion, OSVersion);

                StringContent content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                HttpResponseMessage response = await _client.PutAsync(url, content);

                string responseString = await response.Content.ReadAsStringAsync();

                // The result comes from the body text, not the status code. True means the body
                // mentions Unauthorized; false covers other replies and any HttpRequestException,
                // while other exception types are not caught here.
                bool unauthorized = responseString.Contains("Unauthorized");
                if (unauthorized)
                {
                    // CancelPendingRequests cancels every in-flight request on this client,
                    // including ones started by the other methods of the same instance.
                    _client.CancelPendingRequests();
                }
                return unauthorized;
            } catch (HttpRequestException e) {
                Logger.Error("Error when update the info of the system " + uuid + ": " + e.Message);
                _client.CancelPendingRequests();
            }
            return false;
        }

        public async Task<bool> SendSystemData(string uuid, string jsonPayload)
        { 
            try
            { 

                StringContent content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                string url = _apiURL + "bowlingcenters/" + uuid + "/live";

                HttpResponseMessage response = await _client.PostAsync(url, content);
                // Only a 200 reply counts as success, so a 201 or 204 reply is reported as false
                // just like an error.
                bool success = response.StatusCode == System.Net.HttpStatusCode.OK;
                if (!success)
                {
                    _client.CancelPendingRequests();
                }
                return success;
            }
            catch (HttpRequestException e)
            {
                Logger.Error("Error when send data of the system " + uuid + ": " + e.Message);
                _client.CancelPendingRequests();
            }
            return false;
        }

        public async Task<string> GetSyslogLevel(string uuid)
        {
            try
            {
                string url = _apiURL + "bowlingcenters/" + uuid + "/config";
                
                HttpResponseMessage response = await _client.GetAsync(url);
                bool success = response.StatusCode == System.Net.HttpStatusCode.OK;
                if (!success)
                {
                    _client.CancelPendingRequests();
                    // Both a non-200 reply and an HttpRequestException fall back to Info.
                    return "Info";
                }
                string result = await response.Content.ReadAsStringAsync();
                SyslogResponse data = JsonConvert.DeserializeObject<SyslogResponse>(result);
                return data.logLevel;
            }
            catch (HttpRequestException e)
            {
                Logger.Error("Error when requesting syslog level of the system " + uuid + ": " + e.Message);
                _client.CancelPendingRequests();
            }
            return "Info";
        }
    }

    /// <summary>
    /// Json.NET sets only the members present in the JSON, so logLevel stays Warning when a 200
    /// config reply leaves it out.
    /// </summary>
    internal class SyslogResponse
    {
        public string logLevel = "Warning";
    }
}
