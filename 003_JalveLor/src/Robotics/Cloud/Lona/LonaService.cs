/*
 * Talks to the remote container service over HTTP for a given serial number and user. Each of the
 * four request methods builds a URL from the base URL, sends it with the user's credentials
 * through the shared client, and turns the response into a model or a bool. Only creation adds
 * optional query parameters, which FormatUrl appends. Every request method catches its own
 * exceptions and logs them, along with non-success statuses. Callers therefore see failure only as
 * null or false, never as a throw.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.Lona
{
    public class LonaService
    {
        /// <summary>
        /// Base URL that every request path is appended to; it is set once in the constructor.
        /// </summary>
        private readonly string _baseUrl;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly HttpClient _client = HttpClientSingleton.GetInstance();

        public LonaService(string url = default)
        {
            // Only null falls back to the built-in base URL. Any other string is used unchanged,
            // so a trailing '/' in it would give a doubled '/' in request paths.
            _baseUrl = url ?? "https://robotics-api.example/lona";
        }

        public async Task<ContainerModel> CreateContainerAsync(uint serialNumber, UserProfile user, CancellationToken cancellationToken,
            string traceId = null,
            string imageTagName = null,
            string dataPath = null)
        {
            try
            {
                // The serial number goes into the path; FormatUrl then appends the optional query
                // parameters.
                string url = $"{_baseUrl}/container/create/{serialNumber}";
                url = FormatUrl(url, traceId, imageTagName, dataPath);

                // The request body is an empty string; every input travels in the URL.
                var response = await _client.PostWithCredentialsAsync(url, new StringContent(""), user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    var jsonString = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<ContainerModel>(jsonString);
                }

                // On a 409 the response body is read and logged; for other failures only the
                // reason phrase is logged.
                if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    _logger.Error("Got HTTP Conflict when trying to create LONA container: " + (await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    _logger.Error("Got error when trying to create a LONA container: " + response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                // Any exception ends up here, including cancellation through the token, and
                // becomes a null result instead of a throw.
                _logger.Error(e);
            }

            // Null signals either a non-success status or a caught exception.
            return null;
        }

        public async Task<ContainerModel> GetContainerStatusAsync(uint serialNumber, UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                // Same pattern as creation: success yields the deserialized model, and anything
                // else is logged and returns null.
                var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}/container/status/{serialNumber}", user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    var contents = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<ContainerModel>(contents);
                }

                _logger.Error("Got error when trying to get LONA container status: " + response.ReasonPhrase);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return null;
        }

        public async Task<AllContainersModel> GetAllContainersAsync(UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                // Lists the user's active containers; no serial number is involved.
                var response = await _client.GetWithUserCredentialsAsync(_baseUrl + "/container/activelisting", user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    var contents = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<AllContainersModel>(contents);
                }

                _logger.Error("Got error when trying to get all LONA containers: " + response.ReasonPhrase);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return null;
        }

        public async Task<bool> CleanupContainerAsync(uint serialNumber, UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                // Success is judged only by the status code; the response body is not read.
                var response = await _client.DeleteWithUserCredentialsAsync($"{_baseUrl}/container/cleanup/{serialNumber}", user, cancellationToken);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error($"Cleanup LONA container for {serialNumber} failed: {response.ReasonPhrase}");
                }

                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                _logger.Error("Got error when trying to cleanup a LONA container");
                _logger.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Appends each non-null value as a query parameter, using '?' for the first one present
        /// and '&amp;' for the rest; values are appended exactly as given. Example: traceId "t1",
        /// imageTagName null and dataPath "d" on "/container/create/5" give
        /// "/container/create/5?traceId=t1&amp;dataPath=d".
        /// </summary>
        private string FormatUrl(string url, string traceId, string imageTagName, string dataPath)
        {
            if (traceId != null)
            {
                url += "?traceId=" + traceId;
            }

            if (imageTagName != null)
            {
                // The image tag follows '&' only when a trace id was already added.
                if (traceId != null)
                {
                    url += "&imageTag=" + imageTagName;
                }
                else
                {
                    url += "?imageTag=" + imageTagName;
                }
            }

            if (dataPath != null)
            {
                // dataPath comes last, so it opens the query string only when both earlier values
                // are null.
                if (imageTagName != null || traceId != null)
                {
                    url += "&dataPath=" + dataPath;
                }
                else
                {
                    url += "?dataPath=" + dataPath;
                }
            }

            return url;
        }
    }
}
