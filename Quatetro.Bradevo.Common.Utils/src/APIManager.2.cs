/*
 * Sends this system's JSON requests to the API base URL from the API_URL app setting, all under
 * "bowlingcenters/<uuid>". One HttpClient is shared by every call, and the constructor sets its
 * ApiKey and JSON Accept headers once. UpdateSystemInfo PUTs version details, SendSystemData POSTs
 * a live payload, and GetSyslogLevel GETs the config and reads its log level. On an
 * HttpRequestException each method logs it and calls CancelPendingRequests, which cancels every
 * request then in flight on this shared client, not only its own.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;

namespace Quatetro.Bradevo.Common.Utils
{
    public class APIManager
    {

        private readonly HttpClient _client;

        private string _apiURL;
        private static readonly ILogger Logger = Quatetro.Bradevo.Common.Utils.Logger.Default;

        public APIManager()
        {
            // The value is joined to paths by plain concatenation, so it has to end with a slash,
            // as in ".../api/" + "bowlingcenters/" + uuid.
            _apiURL = ConfigurationManager.AppSettings["API_URL"];

            _client = new HttpClient();
            _client.DefaultRequestHeaders.Add("ApiKey", Globals.API_KEY);
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public async Task<bool> UpdateSystemInfo(string uuid, string key, string agentVersion, string systemVersion, string OSVersion)
        {
            try
            {
                string url = _apiURL + "bowlingcenters/" + uuid;
                // Doubled braces are literal braces in String.Format, and the placeholders are not
                // in argument order: {1} agentVersion fills "agent", {2} systemVersion fills
                // "scoringSystemVersion" and {3} OSVersion fills "operatingSystem".
                string body = String.Format("{{\"key\":\"{0}\",\"changeset\":{{\"scoringSystem\":\"bradevo_sync\",\"operatingSystem\":\"{3}\",\"scoringSystemVersion\":\"{2}\",\"agent\":\"{1}\"}}}}", key, agentVersion, systemVersion, OSVersion);
                StringContent content = new StringContent(body, Encoding.UTF8, "application/json");
                var data = await(await _client.PutAsync(url, content)).Content.ReadAsStringAsync();

                // True means the reply body contained "Unauthorized", so true reports an auth
                // failure rather than success; every other reply, including server errors, returns
                // false.
                bool res = data.Contains("Unauthorized");
                if (res)
                {
                    _client.CancelPendingRequests();
                }
                return res;
            }
            catch (HttpRequestException httpMsg)
            {
                Logger.Error("Error when update the info of the system " + uuid + ": " + httpMsg.Message);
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
                // Only status 200 counts as success, so a 201 or 204 reply also returns false and
                // cancels pending requests.
                bool res = (await _client.PostAsync(url, content)).StatusCode == System.Net.HttpStatusCode.OK;
                if (!res)
                {
                    _client.CancelPendingRequests();
                }
                return res;
            }
            catch (HttpRequestException httpMsg)
            {
                Logger.Error("Error when send data of the system " + uuid + ": " + httpMsg.Message);
                _client.CancelPendingRequests();
            }
            
            return false; 
        }

        public async Task<String> GetSyslogLevel(string uuid)
        {
            try
            {
                String url = _apiURL + "bowlingcenters/" + uuid + "/config";
                var response = await _client.GetAsync(url);

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                {
                    _client.CancelPendingRequests();
                    return "Info";
                }

                // Only an OK reply is parsed; a non-OK reply falls back to "Info" as a failed
                // request does.
                return JsonConvert.DeserializeObject<SyslogResponse>(await response.Content.ReadAsStringAsync()).logLevel;
            }
            catch (HttpRequestException httpMsg)
            {
                Logger.Error("Error when requesting syslog level of the system " + uuid + ": " + httpMsg.Message);
                _client.CancelPendingRequests();
            }

            // Reached only after a caught HttpRequestException, so callers get "Info" both here
            // and on a non-OK reply.
            return "Info"; 
        }
    }

}
