/*
 * Sends signing and pin requests for a device serial number to a cloud key-management HTTP API and
 * returns values read from the JSON replies. Every method builds its URL from the static base URL
 * and sends through the shared static HttpClient, and Initialize may replace both for all later
 * calls. Requests go out through GetWithUserCredentialsAsync or SendWithUserCredentialsAsync with
 * the caller's UserProfile. On a success status one property of the body is returned, or true. Any
 * other status throws HttpRequestException whose message is the response body text.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.KeyManagement
{
    public class KeyManagement
    {
        public const string DefaultBaseUrl = "https://cloudapi.example/keymanagement";
        /// <summary>
        /// Kept without a trailing slash because each request appends a path starting with "/".
        /// Initialize trims slashes to keep that true.
        /// </summary>
        private static string _baseUrl = DefaultBaseUrl;
        /// <summary>
        /// Obtained from the singleton at type initialization and shared by every call until
        /// Initialize swaps it.
        /// </summary>
        private static HttpClient _client = HttpClientSingleton.GetInstance();

        public static void Initialize(string baseUrl = DefaultBaseUrl, HttpClient httpClient = null)
        {
            _baseUrl = baseUrl.TrimEnd('/');
            // A null client falls back to the singleton, not to a client set by an earlier
            // Initialize.
            _client = httpClient ?? HttpClientSingleton.GetInstance();
        }

        /// <summary>
        /// Signs a challenge using the legacy endpoint, without specifying a key id. 
        /// </summary>
        [Obsolete("Use the SignChallenge function with a KeyId parameter instead")]
        public static async Task<string> SignChallenge(UserProfile user, string challenge, LoginLevel type, string serialNumber, CancellationToken token)
        {
            // Resolved first, so an unsupported level throws ArgumentOutOfRangeException before
            // any request is sent.
            var endpointType = ConvertToLoginLevelString(type);
            // Challenge and serial are placed in the path as given. With LoginLevel.Service,
            // challenge "abc" and serial "123", the URL ends in "/sign/abc/service/123".
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}/sign/{challenge}/{endpointType}/{serialNumber}", user, token);

            if (response.IsSuccessStatusCode)
            {
                var respJson = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync());
                // If the reply has no "signature" property, the indexer yields null and ToString
                // on it throws NullReferenceException.
                return respJson["signature"].ToString();
            }

            throw new HttpRequestException(await response.Content.ReadAsStringAsync());
        }

        public static async Task<string> SignChallenge(UserProfile user, string challenge, LoginLevel type, string serialNumber, int keyId, CancellationToken token)
        {
            var endpointType = ConvertToLoginLevelString(type);
            // Same route as the legacy overload with keyId added as a last segment, for example
            // "/sign/abc/service/123/2".
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}/sign/{challenge}/{endpointType}/{serialNumber}/{keyId}", user, token);

            if (response.IsSuccessStatusCode)
            {
                var respJson = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync());
                return respJson["signature"].ToString();
            }

            throw new HttpRequestException(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Posts the specified pin to the cloud.
        /// </summary>
        /// <param name="keyId">Optional key id</param>
        public static async Task<bool> PostSecurityCodeToCloud(UserProfile user, string secCode, string serialNumber, CancellationToken token, int keyId = -1)
        {
            // Property names are lower case here, unlike the "securityCode" and "keyId" names that
            // DecryptPin sends. When no key is given, keyId -1 is sent as is.
            var jsonObj = new JObject
            {
                { "securitycode", secCode },
                { "keyid", keyId }
            };
            var content = new StringContent($"{jsonObj}");
            var request = new HttpRequestMessage(HttpMethod.Post, $"{_baseUrl}/pin/{serialNumber}")
            {
                Content = content
            };
            // Replaces the text/plain type that StringContent sets by default, so the body is
            // labelled as JSON.
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response =
                await _client.SendWithUserCredentialsAsync(request, user, token);

            if (response.IsSuccessStatusCode)
            {
                // The method never returns false, because failure throws instead.
                return true;
            }

            throw new HttpRequestException(await response.Content.ReadAsStringAsync());
        }
        
        public static async Task<string> GetDecryptedPinFromCloud(UserProfile user, string serialNumber, CancellationToken token)
        {
            var response =
                await _client.GetWithUserCredentialsAsync($"{_baseUrl}/pin/{serialNumber}", user, token);

            if (response.IsSuccessStatusCode)
            {
                var json = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync());
                // Returns the "pinCode" property as text. A missing property throws, as in
                // SignChallenge.
                return json["pinCode"].ToString();
            }

            throw new HttpRequestException(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Attempts to decrypt pin using the specified securityCode.
        /// </summary>
        /// <param name="keyId">Optional key id</param>
        public static async Task<string> DecryptPin(UserProfile user, string serialNumber, string securityCode, CancellationToken token, int keyId = -1)
        {
            var jsonObj = new JObject
            {
                { "securityCode", securityCode },
                { "serialnumber", serialNumber },
                { "keyId", keyId }
            };
            
            var content = new StringContent(jsonObj.ToString());
            // The serial number travels in the body here, whereas the pin endpoints above carry it
            // in the path.
            var request = new HttpRequestMessage(HttpMethod.Post, $"{_baseUrl}/pin/decrypt") { Content = content };
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await _client.SendWithUserCredentialsAsync(request, user, token);

            if (response.IsSuccessStatusCode)
            {
                var json = JsonConvert.DeserializeObject<JObject>(await response.Content.ReadAsStringAsync());
                return json["pinCode"].ToString();
            }
            throw new HttpRequestException(await response.Content.ReadAsStringAsync());
        }
        
        /// <summary>
        /// Maps exactly three levels to lower-case path segments. Any other LoginLevel value throws
        /// ArgumentOutOfRangeException naming "type".
        /// </summary>
        private static string ConvertToLoginLevelString(LoginLevel type)
        {
            string endpointType;
            switch (type)
            {
                case LoginLevel.Operator:
                    endpointType = "operator";
                    break;
                case LoginLevel.Service:
                    endpointType = "service";
                    break;
                case LoginLevel.Advanced:
                    endpointType = "advanced";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }

            return endpointType;
        }
    }
}
