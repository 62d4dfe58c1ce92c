/*
 * Static client for the firmware-over-the-air REST endpoints: session serial numbers, session
 * summaries and session log downloads. All methods share one HttpClient and one base URL that
 * Initialize sets, so Initialize must run before any request. Each call sends a GET with the
 * user's credentials and checks the status code before reading the body. Every failure lands in a
 * catch block. With throwException set, the exception is rethrown. Otherwise it is logged and the
 * method returns null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.Fota.Models;
using JalveLor.Robotics.MowerInterface.Extensions;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Fota;

public static class FotaService
{
    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Base URL used when Initialize gets no argument.
    /// </summary>
    public const string FotaLiveUrl = "https://robotics-api.example/fota";
    /// <summary>
    /// Shared instance from HttpClientSingleton, used by every request in this class.
    /// </summary>
    private static readonly System.Net.Http.HttpClient _client = HttpClientSingleton.GetInstance();

    /// <summary>
    /// Shared by all methods; stays null until Initialize is called.
    /// </summary>
    private static string _baseUrl = null!;

    public static void Initialize(string? url = null)
    {
        _baseUrl = url ?? FotaLiveUrl;
    }

    public static async Task<IEnumerable<uint>?> GetSerialNumbersByLatestSessionAsync(FotaEnvironment environment, int deviceType, int deviceVariant, int amount, UserProfile user, CancellationToken cancellationToken, bool throwException = false)
    {
        try
        {
            // The environment enum is interpolated by its ToString, so its member name becomes a
            // path segment.
            var url = $"{_baseUrl}/{environment}/statistics/sessions/serialNumbers?deviceType={deviceType}&deviceVariant={deviceVariant}&amount={amount}";
            var response = await _client.GetWithUserCredentialsAsync(url, user, cancellationToken);

            if (!response.IsSuccessStatusCode)
            {
                // Thrown inside the try, so in non-throwing mode the catch below logs it and the
                // method returns null.
                throw new JalveLorHttpException("Got non-success status code when trying to get GetSerialNumbersByLatestSessionAsync. " + response.ReasonPhrase, response.StatusCode);
            }

            var responseContent = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(responseContent))
            {
                throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
            }

            // A body of the JSON literal null deserializes to null, which is returned as is.
            return JsonConvert.DeserializeObject<IEnumerable<uint>>(responseContent);
        }
        catch (Exception e)
        {
            if (throwException)
            {
                throw;
            }

            _logger.Error(e);
        }

        return null;
    }

    [Obsolete("This method is deprecated. Use GetDetailedMowerSessionSummaries instead.")]
    public static async Task<List<FotaSessionSummary>?> GetMowerSessionSummaries(uint serialNumber, DateTime fromDate, DateTime toDate, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
        try
        {
            // Both dates go through ConvertToUnixTimeStamp before being sent as the start and end
            // query values.
            var url = $"{_baseUrl}/mower/{serialNumber}/SessionSummaries?start={fromDate.ConvertToUnixTimeStamp()}&end={toDate.ConvertToUnixTimeStamp()}";
            var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(responseContent))
                {
                    // In non-throwing mode an empty body is only logged, and execution continues
                    // to the deserialize step below.
                    if (throwException)
                    {
                        throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                    }

                    _logger.Error($"Response content was empty from {url}");
                }

                return JsonConvert.DeserializeObject<List<FotaSessionSummary>>(responseContent);
            }

            // Reached only for a non-success status; the success branch has already returned.
            if (throwException)
            {
                throw new JalveLorHttpException("Got non-success status code when trying to get GetMowerSessionSummaries", response.StatusCode);
            }

            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
        }
        catch (Exception e)
        {
            if (throwException)
            {
                throw;
            }

            _logger.Error(e);
        }

        return null;
    }

    public static async Task<byte[]?> DownloadLogAsync(string environment, string sessionId, UserProfile user, CancellationToken cancellationToken, bool throwException = false)
    {
        try
        {
            // Unlike the other methods, the environment is passed here as a plain string.
            var url = $"{_baseUrl}/{environment}/session/{sessionId}/log";
            var response = await _client.GetWithUserCredentialsAsync(url, user, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                // Returns the raw body bytes with no empty check, so an empty body yields an empty
                // array rather than null.
                return await response.Content.ReadAsByteArrayAsync();
            }

            if (throwException)
            {
                throw new JalveLorHttpException("Got non-success status code when trying to get DownloadLogAsync", response.StatusCode);
            }

            _logger.Error($"Failed to get {url}, {response.StatusCode} {response.ReasonPhrase}");
        }
        catch (Exception e)
        {
            if (throwException)
            {
                throw;
            }

            // Logs the environment and session id with the exception so the failed download can be
            // identified.
            _logger.Error(e, $"Failed to get single session with env={environment} and sessionId={sessionId}");
        }

        return null;
    }

    public static async Task<List<DetailedSessionSummary>?> GetDetailedMowerSessionSummaries(uint serialNumber, DateTime fromDate, DateTime toDate, UserProfile userProfile, CancellationToken cancellationToken, bool throwException = false)
    {
        try
        {
            // Same flow as GetMowerSessionSummaries, but against the DetailedSessionSummaries
            // endpoint and with the DetailedSessionSummary model.
            var url = $"{_baseUrl}/mower/{serialNumber}/DetailedSessionSummaries?start={fromDate.ConvertToUnixTimeStamp()}&end={toDate.ConvertToUnixTimeStamp()}";
            var response = await _client.GetWithUserCredentialsAsync(url, userProfile, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(responseContent))
                {
                    if (throwException)
                    {
                        throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                    }

                    _logger.Error($"Response content was empty from {url}");
                }

                return JsonConvert.DeserializeObject<List<DetailedSessionSummary>>(responseContent);
            }

            if (throwException)
            {
                throw new JalveLorHttpException("Got non-success status code when trying to get GetDetailedMowerSessionSummaries", response.StatusCode);
            }

            _logger.Error("Got error when trying to get access information. " + response.ReasonPhrase);
        }
        catch (Exception e)
        {
            if (throwException)
            {
                throw;
            }

            _logger.Error(e);
        }

        return null;
    }
}
