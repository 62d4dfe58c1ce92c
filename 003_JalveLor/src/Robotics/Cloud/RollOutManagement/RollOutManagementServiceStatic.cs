/*
 * Static facade over RollOutManagementService that shares one class logger, the HttpClient from
 * HttpClientSingleton and a mutable base URL across all callers. Each method creates a fresh
 * service with the current values and returns its task unchanged, so results, null returns and
 * logging match the instance methods. It forwards the group, publish and group or environment
 * change-log operations; the base-branch calls exist only on the instance class.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.RollOutManagement;

public static class RollOutManagementServiceStatic
{
    private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
    private static readonly HttpClient _client = HttpClientSingleton.GetInstance();
    /// <summary>
    /// Read on every call, so a SetUrl call changes the endpoint for all later requests from any
    /// caller.
    /// </summary>
    private static string _baseUrl = "https://robotics-api.example/rolloutmanagement/";

    /// <summary>
    /// Adds a trailing slash only if it is missing: "a/b" becomes "a/b/", and "a/b/" stays as it
    /// is. The service constructor normalizes again, so either form works; a null url throws on
    /// EndsWith.
    /// </summary>
    public static void SetUrl(string url)
    {
        _baseUrl = url.EndsWith("/") ? url : url + "/";

    }

    public static Task<IEnumerable<WhiteListGroupItem>> GetWhiteListGroupItemsAsync(EnvironmentType environment, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        // A new instance per call captures _baseUrl at call time, so a SetUrl during an in-flight
        // request does not change that request's URL.
        return new RollOutManagementService(_client, _logger, _baseUrl).GetWhiteListGroupItemsAsync(environment, credentials, cancellationToken);
    }

    public static Task<SaveWhiteListGroupItemResult> SaveWhiteListGroupItemAsync(WhiteListGroupItem whiteListItemToStore, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        return new RollOutManagementService(_client, _logger, _baseUrl).SaveWhiteListGroupItemAsync(whiteListItemToStore, credentials, cancellationToken);
    }

    public static Task<bool> DeleteWhiteListGroupItemAsync(string groupId, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        return new RollOutManagementService(_client, _logger, _baseUrl).DeleteWhiteListGroupItemAsync(groupId, credentials, cancellationToken);
    }

    /// <summary>
    /// Forwards to the obsolete groups/publish route; PublishEnvironmentRolloutBundleAsync below
    /// uses publish/all instead.
    /// </summary>
    public static Task<bool> PublishEnvironmentAsync(EnvironmentType environment, string releaseNotes, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        return new RollOutManagementService(_client, _logger, _baseUrl).PublishEnvironmentAsync(environment, releaseNotes, credentials, cancellationToken);
    }

    public static Task<bool> PublishEnvironmentRolloutBundleAsync(EnvironmentType environment, string releaseNotes, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        return new RollOutManagementService(_client, _logger, _baseUrl).PublishEnvironmentRolloutBundleAsync(environment, releaseNotes, credentials, cancellationToken);
    }

    public static Task<IEnumerable<WhiteListGroupChangeLogItem>> GetChangeLogItemsForGroupItemIdAsync(string groupId, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        return new RollOutManagementService(_client, _logger, _baseUrl).GetChangeLogItemsForGroupItemIdAsync(groupId, credentials, cancellationToken);
    }

    public static Task<IEnumerable<WhiteListGroupChangeLogItem>> GetChangeLogItemsForEnvironmentAsync(EnvironmentType environment, DateTime startDate, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        return new RollOutManagementService(_client, _logger, _baseUrl).GetChangeLogItemsForEnvironmentAsync(environment, startDate, credentials, cancellationToken);
    }
}
