/*
 * Static client for the configuration service. Every method sends requests through one shared
 * HttpClient to paths under _url and turns a failing response into a JalveLorHttpException via
 * ReadAndThrowResponseAsync. Initialize sets the base URL and working directory and must run
 * before FindAsync, which keeps fetched configurations in a process-wide dictionary. The obsolete
 * remoting methods exchange orders over end points: EnqueueRequest posts to master/{id},
 * DequeueRequest reads slave/{id}, EnqueueResponse posts to slave and DequeueResponse polls
 * master/{id}. Those obsolete methods do not check Initialized and use whatever _url currently
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.Configuration;

public static class ConfigurationManagement
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Cache for FindAsync; neither Reset nor Initialize clears it, so entries survive a switch to
    /// another service URL.
    /// </summary>
    private static readonly Dictionary<string, DeviceConfiguration> _localCache = new();

    private static readonly HttpClient _client = HttpClientSingleton.GetInstance();

    /// <summary>
    /// Base URL that Initialize may replace; request paths are appended to it directly, so it must
    /// end in a slash.
    /// </summary>
    private static string _url = "https://config.example/configuration/";
    private static string _workingDirectory;

    public static bool Initialized { get; private set; }

    /// <summary>
    /// Restores the default URL and clears the initialized flag; the cache and HTTP client are
    /// kept.
    /// </summary>
    public static void Reset()
    {
        _url = "https://config.example/configuration/";
        _workingDirectory = null;
        Initialized = false;
    }

    /// <summary>
    /// Gets all end points.
    /// </summary>
    [Obsolete]
    public static async Task<EndPoint[]> GetAllEndPoints(UserProfile user, CancellationToken cancel = default)
    {
        var response = await _client.GetWithUserCredentialsAsync(_url + "v2/remoting/endpoint", user, cancel);
        // A null response yields null rather than an exception, while a non-success status throws.
        if (response == null) return null;
        if (!response.IsSuccessStatusCode)
            await ReadAndThrowResponseAsync(response);

        var array = JArray.Parse(await response.Content.ReadAsStringAsync());

        var endPoints = new List<EndPoint>();
        // Each array element must be a JSON object for this cast; a missing id or name becomes
        // null.
        foreach (JObject obj in array)
            endPoints.Add(new EndPoint(obj["id"]?.ToString(), obj["name"]?.ToString()));
        return endPoints.ToArray();
    }

    /// <summary>
    /// Updates the name of an end point. If no end point with the specified id exists, a new empty one will be created.
    /// </summary>
    [Obsolete]
    public static async Task<EndPoint> GetOrCreateEndPoint(UserProfile user, string id, string name = null,
        CancellationToken cancel = default)
    {
        if (string.IsNullOrWhiteSpace(id))
            throw new ArgumentNullException(nameof(id));
        // Example: "robot1" passes, while "robot-1" or a 33-character id is rejected before any
        // request is sent.
        if (!Regex.IsMatch(id, "^[a-zA-Z0-9]+$") || id.Length > 32)
            throw new ArgumentException(
                "Id must match regular expression [a-zA-Z0-9]+ with a maximum of 32 characters.", nameof(id));

        var json = new JObject
        {
            {"id", id},
            {"name", name}
        };

        var response = await _client.PostWithCredentialsAsync(_url + "v2/remoting/endpoint",
            new StringContent(json.ToString(), Encoding.UTF8, "application/json"), user, cancel);
        if (response == null) return null;
        if (!response.IsSuccessStatusCode)
            await ReadAndThrowResponseAsync(response);

        var obj = JObject.Parse(await response.Content.ReadAsStringAsync());
        return new EndPoint(obj["id"]?.ToString(), obj["name"]?.ToString());
    }

    /// <summary>
    /// Enqueues a request for a configuration for the specified end point.
    /// </summary>
    [Obsolete]
    public static async Task<OrderRequest> EnqueueRequest(UserProfile user, EndPoint endPoint, string articleNumber,
        int timeout = 0, CancellationToken cancel = default, string serialNumber = null)
    {
        AssertEndPoint(endPoint, nameof(endPoint));
        var json = new JObject
        {
            {"articleNumber", articleNumber},
            {"timeout", timeout},
            {"serialNumber", serialNumber}
        };

        var response = await _client.PostWithCredentialsAsync(_url + "v2/remoting/master/" + endPoint.Id,
            new StringContent(json.ToString(), Encoding.UTF8, "application/json"), user, cancel);

        if (response == null) return null;
        if (!response.IsSuccessStatusCode)
            await ReadAndThrowResponseAsync(response);

        return JsonConvert.DeserializeObject<OrderRequest>(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Enqueues a response for a previously sent configuration request by the same end point.
    /// </summary>
    [Obsolete]
    public static async Task EnqueueResponse(UserProfile user, OrderResponse order, CancellationToken cancel = default)
    {
        var response = await _client.PostWithCredentialsAsync(_url + "v2/remoting/slave",
            new StringContent(JObject.FromObject(order).ToString(), Encoding.UTF8, "application/json"), user, cancel);

        if (!response.IsSuccessStatusCode)
            await ReadAndThrowResponseAsync(response);
    }

    /// <summary>
    /// Look for a new request
    /// </summary>
    /// <returns>In case a request is available, a <see cref="OrderRequest" />-instance is returned.</returns>
    [Obsolete]
    public static async Task<OrderRequest> DequeueRequest(UserProfile user, EndPoint endPoint,
        CancellationToken cancel = default)
    {
        AssertEndPoint(endPoint, nameof(endPoint));
        var response = await _client.GetWithUserCredentialsAsync(_url + "v2/remoting/slave/" + endPoint.Id, user,
            cancel);

        // Null and non-success responses both go to ReadAndThrowResponseAsync, which throws for
        // each of them.
        if (response == null || !response.IsSuccessStatusCode)
        {
            await ReadAndThrowResponseAsync(response);
            return null;
        }

        // 204 No Content counts as success, so an empty queue reaches this check and returns null.
        if (response.StatusCode == HttpStatusCode.NoContent) return null;

        return JsonConvert.DeserializeObject<OrderRequest>(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Looks for a response for a previously sent request by the same end point.
    /// </summary>
    /// <param name="pollingInterval">
    /// Polling interval which is used if there is no response available directly.
    /// Value is in milliseconds; set to a value smaller than 1 to turn off polling.
    /// Default: 3 seconds.
    /// </param>
    [Obsolete]
    public static async Task<OrderResponse> DequeueResponse(UserProfile user, EndPoint endPoint,
        CancellationToken cancel = default, int pollingInterval = 3000)
    {
        AssertEndPoint(endPoint, nameof(endPoint));
        OrderResponse order = null;

        // Loops until a response is parsed or the token is cancelled; a token already cancelled
        // before the first pass returns null without any request.
        while (order == null && !cancel.IsCancellationRequested)
        {
            HttpResponseMessage response;
            try
            {
                response = await _client.GetWithUserCredentialsAsync(_url + "v2/remoting/master/" + endPoint.Id,
                    user,
                    cancel);
                if (response == null || response.StatusCode == HttpStatusCode.NoContent)
                {
                    if (pollingInterval > 0)
                    {
                        // Intervals below one second are raised to 1000 ms, so 200 waits 1000
                        // while 5000 waits 5000; an interval below 1 returns null after the first
                        // empty answer.
                        await Task.Delay(pollingInterval < 1000 ? 1000 : pollingInterval, cancel);
                        continue;
                    }

                    return null;
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation during the request or the delay ends the poll with null rather than
                // throwing.
                return null;
            }

            // Only a non-null, non-204 response gets here; a failure status throws and stops
            // polling.
            if (!response.IsSuccessStatusCode)
                await ReadAndThrowResponseAsync(response);

            var content = await response.Content.ReadAsStringAsync();
            // If the body deserializes to null, the loop polls again at once.
            order = JsonConvert.DeserializeObject<OrderResponse>(content);
        }

        return order;
    }

    public static void Initialize(string workingDirectory, string url = "")
    {
        // Reset runs first so that a repeated call with an empty url falls back to the default
        // instead of keeping the previous URL.
        Reset();

        _url = string.IsNullOrWhiteSpace(url) ? _url : url;
        _workingDirectory = workingDirectory;

        if (!string.IsNullOrWhiteSpace(workingDirectory))
        {
            // Only one trailing forward slash is trimmed from the stored path; the directory is
            // created from the argument as given.
            if (_workingDirectory.EndsWith("/"))
                _workingDirectory = _workingDirectory.Substring(0, _workingDirectory.Length - 1);
            System.IO.Directory.CreateDirectory(workingDirectory);
        }

        // Adds the trailing slash that every request path relies on, since paths such as
        // "get/articleNumber/" are appended directly.
        if (!_url.EndsWith("/")) _url += "/";
        Initialized = true;
    }

    public static async Task<DeviceConfiguration> FindAsync(UserProfile user, string articleNumber,
        CancellationToken cancel, bool getFromCache = true, string softwareVersion = null)
    {
        AssertInitialized();

        // The key joins both parts with a dash, so article "A1" with no version gives "A1-" and
        // with version "2.0" gives "A1-2.0"; a null and an empty version share one key.
        var cacheKey = $"{articleNumber}-{softwareVersion}";
        if (string.IsNullOrWhiteSpace(articleNumber))
            throw new ArgumentNullException(nameof(articleNumber));
        if (getFromCache && _localCache.TryGetValue(cacheKey, out var local))
            return local;

        var url = $"{_url}get/articleNumber/{articleNumber}";
        // The same version is sent as "?version=2.0" only when it is non-empty.
        if (!string.IsNullOrEmpty(softwareVersion))
            url += $"?version={softwareVersion}";
        
        var response = await _client.GetWithUserCredentialsAsync(url, user, cancel);
        if (!response.IsSuccessStatusCode)
        {
            // A 404 is logged and returns null without caching, so the next call asks the service
            // again; every other failure throws.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _logger.Error($"Could not find config: {articleNumber} (version: {softwareVersion})");
                return null;
            }

            await ReadAndThrowResponseAsync(response);
        }

        var config = JsonConvert.DeserializeObject<DeviceConfiguration>(await response.Content.ReadAsStringAsync());
        // Stored even when getFromCache is false, so a forced fetch refreshes the cached entry.
        _localCache[cacheKey] = config;

        return config;
    }

    #region Private Helpers

    private static void AssertEndPoint(EndPoint point, string argName)
    {
        // Rejects null end points and those whose Id is null or whitespace.
        if (point == null || !point.IsValid)
            throw new ArgumentException("The argument " + argName + " was null not or not a valid end point.");
    }

    private static void AssertInitialized()
    {
        if (!Initialized)
            throw new InvalidOperationException("Initialize has not been called.");
    }

    private static async Task ReadAndThrowResponseAsync(HttpResponseMessage response)
    {
        // Always throws: a null response gives a generic message, an unreadable body falls back to
        // the reason phrase, and otherwise the body text becomes the message with the status code.
        if (response == null) throw new JalveLorHttpException("Unknown error.");

        string content;
        try
        {
            content = await response.Content.ReadAsStringAsync();
        }
        catch (Exception)
        {
            throw new JalveLorHttpException(response.ReasonPhrase, response.StatusCode);
        }

        throw new JalveLorHttpException(content, response.StatusCode);
    }

    #endregion
}
