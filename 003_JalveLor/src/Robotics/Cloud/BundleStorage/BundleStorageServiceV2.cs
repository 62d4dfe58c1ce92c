/*
 * Each call builds a query URL from the base URL and sends it with the caller's credentials
 * through the HTTP client extensions. A non-success status is raised by
 * AssertSuccessfulResponseAsync, and the JSON body is read into a list of strings. Every failure
 * goes through the same catch.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using JalveLor.Bundle;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.BundleStorage;

/// <summary>
/// Client of the v2 bundle storage. Failures are logged and give null unless throwException is
/// set.
/// </summary>
public class BundleStorageServiceV2
{
    private const string DefaultBaseUrl = "https://bundles.example/bundlestorage/v2";

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly HttpClient _client;
    private readonly string _baseUrl;

    /// <summary>
    /// Settable so another client or base URL can replace the default, which uses the shared HTTP
    /// client.
    /// </summary>
    public static BundleStorageServiceV2 Instance { get; set; } = new BundleStorageServiceV2(HttpClientSingleton.GetInstance());

    public BundleStorageServiceV2(HttpClient client, string baseUrl = DefaultBaseUrl)
    {
        _client = client;
        // Trailing slashes are trimmed so the "/" added when building URLs is not doubled: a base
        // ending in "v2/" becomes "v2".
        _baseUrl = baseUrl.TrimEnd('/');
    }

    /// <summary>
    /// The software package versions of every bundle in state Released or Verification.
    /// </summary>
    public async Task<IEnumerable<string>> GetReleasedAndVerificationSoftwarePackageVersions(IUserCredentials userCredentials,
        CancellationToken cancelToken, bool throwException = false)
    {
        // The states parameter is repeated once per state, so both Released and Verification
        // bundles are asked for.
        var url = $"{_baseUrl}/softwarepackageversions?states={BundleState.Released}&states={BundleState.Verification}";
        try
        {
            var response = await _client.GetWithUserCredentialsAsync(url, userCredentials, cancelToken);
            await response.AssertSuccessfulResponseAsync();
            // A body of JSON null deserializes to null.
            return JsonConvert.DeserializeObject<List<string>>(await response.Content.ReadAsStringAsync(cancelToken));
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to get software package versions using url: {url}");
            if (throwException)
            {
                // A bare rethrow keeps the original exception and stack trace after the error is
                // logged.
                throw;
            }
        }

        return null;
    }
}
