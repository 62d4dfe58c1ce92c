/*
 * Client for a rollout-management HTTP API that reads and edits white-list groups and base
 * branches, publishes environments and fetches change logs. Every public method builds its URL
 * from the normalized base URL and sends the request through the credential-attaching HttpClient
 * extensions. It reads the body and deserializes it with Newtonsoft only on a success status.
 * Group items cross the wire in an internal shape and are converted on both sides, while
 * base-branch and change-log items are deserialized as is. No method lets an error escape: a
 * failing status or any exception is logged and turned into null, false or a failure result.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.RollOutManagement.Internal;
using ILogger = NLog.ILogger;

namespace JalveLor.Robotics.Cloud.RollOutManagement;

public class RollOutManagementService
{
    /// <summary>
    /// Default endpoint used when callers pass no base URL; the constructor normalizes its trailing
    /// slash like any other value.
    /// </summary>
    private const string DefaultBaseUrl = "https://robotics-api.example/rolloutmanagement/";

    private readonly ILogger _logger;
    /// <summary>
    /// Supplied by the caller and never disposed here, so its lifetime belongs to whoever created
    /// it.
    /// </summary>
    private readonly HttpClient _client;
    private readonly string _baseUrl;

    /// <summary>
    /// Only stores references and normalizes the URL, so building one per call, as the static
    /// facade does, costs little.
    /// </summary>
    public RollOutManagementService(HttpClient client, ILogger logger, string baseUrl = DefaultBaseUrl)
    {
        _client = client;
        // Strips one trailing slash and adds one back, so paths can be appended without a
        // separator: "a/b" and "a/b/" both become "a/b/". A null baseUrl makes Regex.Replace
        // throw.
        _baseUrl = Regex.Replace(baseUrl, "/$", "") + "/";
        // A null logger falls back to the NLog logger for this class, so the logging calls below
        // never receive null.
        _logger = logger ?? LogManager.GetCurrentClassLogger();
    }

    /// <summary>
    /// The environment is interpolated with its enum ToString, so the request goes to groups/
    /// followed by the member name. A failed call returns null, not an empty sequence, so callers
    /// must tell the two apart.
    /// </summary>
    public async Task<IEnumerable<WhiteListGroupItem>> GetWhiteListGroupItemsAsync(EnvironmentType environment, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}groups/{environment}", credentials, cancellationToken);

            // The body is read before the status check so that it can be included in the error log
            // on failure.
            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // Deserializes into the internal group shape and converts it to the public
                // WhiteListGroupItem model via ToWhiteListGroupItems.
                return JsonConvert.DeserializeObject<IEnumerable<WhiteListGroupItemInternal>>(responseString).ToWhiteListGroupItems();
            }

            _logger.Error($"{nameof(GetWhiteListGroupItemsAsync)} failed: {response.StatusCode}, {responseString}");
        }
        catch (Exception ex)
        {
            // This catch also swallows cancellation, so a cancelled token yields null here instead
            // of an OperationCanceledException.
            _logger.Error(ex);
        }

        return null;
    }

    /// <summary>
    /// The item is converted to its internal shape before posting to group. The item in the
    /// response is converted back for the success result, so SavedItem reflects the response body
    /// rather than the argument.
    /// </summary>
    public async Task<SaveWhiteListGroupItemResult> SaveWhiteListGroupItemAsync(WhiteListGroupItem whiteListItemToStore, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + "group", whiteListItemToStore.ToWhiteListGroupItemInternal(), credentials, cancellationToken);

            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                _logger.Info($"Successfully stored white list group item.");
                return SaveWhiteListGroupItemResult.CreateSuccessResult(JsonConvert.DeserializeObject<WhiteListGroupItemInternal>(responseString).ToWhiteListGroupItem());
            }

            _logger.Error($"Failed to store white list group item. Reason: {response.StatusCode}, {responseString}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Caught exception when trying to store white list group item.");
        }

        // Reached both on a non-success status and after an exception, so a failure result carries
        // no reason; only the logs hold it.
        return SaveWhiteListGroupItemResult.CreateFailureResult();
    }

    /// <summary>
    /// groupId is concatenated into the path as given, with no escaping. Unlike the other calls,
    /// this method never reads the body, so only the status code is logged on failure. Cancellation
    /// and other exceptions also come back as false.
    /// </summary>
    public async Task<bool> DeleteWhiteListGroupItemAsync(string groupId, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.DeleteWithUserCredentialsAsync(_baseUrl + "group/" + groupId, credentials, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                _logger.Info("Successfully deleted white list group item: {0}", groupId);
                return true;
            }

            _logger.Error("Failed to delete white list group item: {0}. Reason: {1}", groupId, response.StatusCode);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Caught exception when trying to delete white list group item: {0}.", groupId);
        }

        return false;
    }

    /// <summary>
    /// Same contract as the group read, but items deserialize straight into WhiteListBaseBranchItem
    /// with no internal conversion.
    /// </summary>
    public async Task<IEnumerable<WhiteListBaseBranchItem>> GetWhiteListBaseBranchItemsAsync(IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}basebranch", credentials, cancellationToken);

            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<IEnumerable<WhiteListBaseBranchItem>>(responseString);
            }

            _logger.Error($"{nameof(GetWhiteListBaseBranchItemsAsync)} failed: {response.StatusCode}, {responseString}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return null;
    }

    /// <summary>
    /// Posts the public model unchanged to basebranch; the success result holds the item
    /// deserialized from the response.
    /// </summary>
    public async Task<SaveWhiteListBaseBranchItemResult> SaveWhiteListBaseBranchItemAsync(WhiteListBaseBranchItem item, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + "basebranch", item, credentials, cancellationToken);

            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                _logger.Info("Successfully stored white list base branch item.");
                return SaveWhiteListBaseBranchItemResult.CreateSuccessResult(JsonConvert.DeserializeObject<WhiteListBaseBranchItem>(responseString));
            }

            _logger.Error($"Failed to store white list base branch item. Reason: {response.StatusCode}, {responseString}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Caught exception when trying to store white list base branch item.");
        }

        return SaveWhiteListBaseBranchItemResult.CreateFailureResult();
    }

    /// <summary>
    /// Mirrors the group delete against basebranch/{id}: returns true only on a success status, and
    /// false on a failing status or any exception.
    /// </summary>
    public async Task<bool> DeleteWhiteListBaseBranchItemAsync(string id, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.DeleteWithUserCredentialsAsync(_baseUrl + "basebranch/" + id, credentials, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                _logger.Info("Successfully deleted white list base branch item: {0}", id);
                return true;
            }

            _logger.Error("Failed to delete white list base branch item: {0}. Reason: {1}", id, response.StatusCode);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Caught exception when trying to delete white list base branch item: {0}.", id);
        }

        return false;
    }

    /// <summary>
    /// Posts to groups/publish/{environment} with releaseNotes as the payload. It returns false on
    /// a failing status or exception without reading the body.
    /// </summary>
    [Obsolete("Please use PublishEnvironmentRolloutBundleAsync instead. Will be removed when new RolloutManagement.API is live")]
    public async Task<bool> PublishEnvironmentAsync(EnvironmentType environment, string releaseNotes, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.PostJsonWithCredentialsAsync($"{_baseUrl}groups/publish/{environment}", releaseNotes, credentials, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                _logger.Info("Successfully published environment: {0}.", environment);
                return true;
            }

            _logger.Error("Failed to publish environment. Reason: {0}", response.StatusCode);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Caught exception when trying to publish environment.");
        }

        return false;
    }

    /// <summary>
    /// Same contract as PublishEnvironmentAsync; only the route differs: publish/all/{environment}.
    /// </summary>
    public async Task<bool> PublishEnvironmentRolloutBundleAsync(EnvironmentType environment, string releaseNotes, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.PostJsonWithCredentialsAsync($"{_baseUrl}publish/all/{environment}", releaseNotes, credentials, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                _logger.Info("Successfully published environment: {0}.", environment);
                return true;
            }

            _logger.Error("Failed to publish environment. Reason: {0}", response.StatusCode);
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Caught exception when trying to publish environment.");
        }

        return false;
    }

    /// <summary>
    /// groupId goes unescaped into changelog/{groupId}, and a null return signals failure as in the
    /// other reads.
    /// </summary>
    public async Task<IEnumerable<WhiteListGroupChangeLogItem>> GetChangeLogItemsForGroupItemIdAsync(string groupId, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}changelog/{groupId}", credentials, cancellationToken);

            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<IEnumerable<WhiteListGroupChangeLogItem>>(responseString);
            }

            _logger.Error($"{nameof(GetChangeLogItemsForGroupItemIdAsync)} failed: {response.StatusCode}, {responseString}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return null;
    }

    /// <summary>
    /// Uses the environmentChangelog route, with the environment's enum name in the path and
    /// startDate as a query parameter.
    /// </summary>
    public async Task<IEnumerable<WhiteListGroupChangeLogItem>> GetChangeLogItemsForEnvironmentAsync(EnvironmentType environment, DateTime startDate, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            // startDate is formatted with the invariant culture and escaped here, unlike the yyyy-MM-dd format
            // used for base branch change logs.
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}environmentChangelog/{environment}?startDate={Uri.EscapeDataString(startDate.ToString(CultureInfo.InvariantCulture))}", credentials, cancellationToken);

            // With the invariant culture, DateTime.ToString gives month/day/year plus a 24-hour
            // time, so the slashes, space and colons reach the server as percent escapes.
            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<IEnumerable<WhiteListGroupChangeLogItem>>(responseString);
            }

            _logger.Error($"{nameof(GetChangeLogItemsForEnvironmentAsync)} failed: {response.StatusCode}, {responseString}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return null;
    }

    /// <summary>
    /// Fetches one base branch's change log from basebranch/changelog/{id}, with id unescaped.
    /// </summary>
    public async Task<IEnumerable<WhiteListBaseBranchChangelogItem>> GetChangeLogItemsForBaseBranchAsync(string id, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}basebranch/changelog/{id}", credentials, cancellationToken);

            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<IEnumerable<WhiteListBaseBranchChangelogItem>>(responseString);
            }

            _logger.Error($"{nameof(GetChangeLogItemsForBaseBranchAsync)} failed: {response.StatusCode}, {responseString}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return null;
    }

    /// <summary>
    /// Only the date part of startDate is sent, so any time of day is dropped. The route ends in a
    /// slash before the query string.
    /// </summary>
    public async Task<IEnumerable<WhiteListBaseBranchChangelogItem>> GetBaseBranchesChangeLogAsync(DateTime startDate, IUserCredentials credentials, CancellationToken cancellationToken)
    {
        try
        {
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}basebranch/changelog/?startDate={startDate:yyyy-MM-dd}", credentials, cancellationToken);

            var responseString = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<IEnumerable<WhiteListBaseBranchChangelogItem>>(responseString);
            }

            _logger.Error($"{nameof(GetBaseBranchesChangeLogAsync)} failed: {response.StatusCode}, {responseString}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
        }

        return null;
    }
}
