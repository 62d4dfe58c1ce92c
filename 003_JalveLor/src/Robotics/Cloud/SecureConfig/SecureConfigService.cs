using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.MowerInterface.Models;

// ReSharper disable once CheckNamespace
namespace JalveLor.Robotics.Cloud.SecureConfig;

/// <summary>
/// Static facade over the secure config endpoints, sharing one HttpClient, one logger and one
/// mutable base URL across all callers.
/// </summary>
public static class SecureConfigService
{
    /// <summary>
    /// Role checked by AssertAccessAndThrow before any call that creates or changes a config
    /// profile model.
    /// </summary>
    private const string ProductionRoleName = "prodsecureconfig";

    /// <summary>
    /// Changes the base URL for every later call process-wide, so it should be set before requests
    /// are in flight.
    /// </summary>
    public static void SetUrl(string newUrl)
    {
        _baseUrl = newUrl;
        if (!_baseUrl.EndsWith("/"))
        {
            _baseUrl = _baseUrl + "/";
        }
    }

    /// <summary>
    /// Return true on success, false on http failure.
    /// Throws exception if some unexpected error occurred.
    /// </summary>
    public static async Task<bool> PostNewConfigProfileAsync(ConfigProfile configProfile, UserProfile user, CancellationToken cancellationToken)
    {
        // The access check runs outside the try block, so an access failure is thrown without
        // being logged here.
        UserProfile.AssertAccessAndThrow(user, ProductionRoleName, RoleAccessLevel.Write);

        try
        {
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + "configprofile/new", configProfile, user, cancellationToken);
            // Logs a non-success body before returning; a failed status yields false rather than
            // an exception.
            await LogErrorIfExistsAsync(response);

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Same request as PostNewConfigProfileAsync but hands back the raw response, so the caller
    /// must inspect the status and body; nothing is logged for HTTP failures.
    /// </summary>
    public static async Task<HttpResponseMessage> PostNewConfigProfileAsyncWithResponseMessage(ConfigProfile configProfile, UserProfile user, CancellationToken cancellationToken)
    {
        UserProfile.AssertAccessAndThrow(user, ProductionRoleName, RoleAccessLevel.Write);

        try
        {
            return await _client.PostJsonWithCredentialsAsync(_baseUrl + "configprofile/new", configProfile, user, cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Begins a transaction for updating a config profile's model. This routine must be followed by:
    /// 1. A call to EndUpdateModelTransactionAsync if the model data was uploaded to blob store OR
    /// 2. A call to <see cref="UpdateModelAsyncService"/> if the model data was uploaded to cosmos DB's model collection.
    ///
    /// Returns null if status code was not a successful status code.
    /// Throws exception if some unexpected arised, for instance the configProfile argument being null.
    /// </summary>
    public static async Task<ConfigProfileTransactionModel?> BeginUpdateModelTransactionAsync(ConfigProfile configProfile, UserProfile user, CancellationToken cancellationToken)
    {
        UserProfile.AssertAccessAndThrow(user, ProductionRoleName, RoleAccessLevel.Write);

        try
        {
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + "updatemodel/begin", configProfile, user, cancellationToken);
            await LogErrorIfExistsAsync(response);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            // A success response with body "null" deserializes to null, which callers cannot tell
            // apart from an HTTP failure.
            return JsonConvert.DeserializeObject<ConfigProfileTransactionModel>(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Ends a transaction initiated by BeginUpdateModelTransactionAsync. The transaction Id is only required when the model data was
    /// uploaded to blob store. See BeginUpdateModelTransactionAsync for more details.
    /// Return true on success, false on http failure.
    /// Throws exception if some unexpected error occurred.
    /// </summary>
    public static async Task<bool> EndUpdateModelTransactionAsync(string transactionId, UserProfile user, CancellationToken cancellationToken)
    {
        UserProfile.AssertAccessAndThrow(user, ProductionRoleName, RoleAccessLevel.Write);

        try
        {
            // The parse result is discarded; it only rejects a non-GUID id before it is
            // concatenated into the URL path.
            Guid.Parse(transactionId); // Make sure transactionId can be parsed. Will throw exception if not.
            // No body is sent; the transaction id in the path is the whole request.
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + "updatemodel/end/" + transactionId, null, user, cancellationToken);
            await LogErrorIfExistsAsync(response);

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Begins a transaction for updating the machine fingerprint for a specific mower. Return null if machine fingerprint is not authorized.
    /// This routine must be followed by a call to EndUpdateFingerprintTransactionAsync to complete the transaction.
    /// Unlike the model transaction where the model can be on both blob store and model collection in CosmosDB,
    /// the fingerprint is always stored in blob store, and the transaction id is always set in responses from this call.
    ///
    /// Throws exception if some unexpected arised, for instance the fingerprint argument being null.
    /// </summary>
    public static async Task<ConfigProfileTransactionModel?> BeginUpdateFingerprintAsync(uint serialNumber, MachineFingerprint fingerprint, UserProfile user, CancellationToken cancellationToken)
    {
        // No AssertAccessAndThrow here.

        try
        {
            // The serial number goes in the path and the fingerprint as the JSON body.
            var response = await _client.PostJsonWithCredentialsAsync(
                $"{_baseUrl}updatefingerprint/begin/{serialNumber}", fingerprint, user, cancellationToken);
            await LogErrorIfExistsAsync(response);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<ConfigProfileTransactionModel>(
                await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Ends a transaction initiated by BeginUpdateFingerprintAsync.
    /// It writes the fingerprint for the mower in transaction to its filename, and removes the in-transaction fingerprint file.
    /// Return true on success, false on http failure.
    /// Throws exception if some unexpected error occurred.
    /// </summary>
    public static async Task<bool> EndUpdateFingerprintTransactionAsync(string transactionId, UserProfile user, CancellationToken cancellationToken)
    {
        // No AssertAccessAndThrow here.

        try
        {
            // Rejects a malformed id before the request so it cannot alter the URL path.
            Guid.Parse(transactionId); // Make sure transactionId can be parsed. Will throw exception if not.
            var response = await _client.PostJsonWithCredentialsAsync(
                _baseUrl + "updatefingerprint/end/" + transactionId, null, user, cancellationToken);
            await LogErrorIfExistsAsync(response);

            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Will throw exception on unexpected error.
    /// </summary>
    public static async Task<CompareFingerprintModel?> CompareFingerprintAsync(uint serialNumber, MachineFingerprint fingerprint, UserProfile user, CancellationToken cancellationToken)
    {
        // No AssertAccessAndThrow here.

        try
        {
            var response = await _client.PostJsonWithCredentialsAsync(
                $"{_baseUrl}comparefingerprint/{serialNumber}", fingerprint, user, cancellationToken);
            await LogErrorIfExistsAsync(response);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<CompareFingerprintModel>(
                await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// DEV ONLY
    /// </summary>
    public static async Task<SignedConfigProfileModel?> DevSignConfigProfile(ConfigProfile configProfile, UserProfile user, CancellationToken cancellationToken, bool throwOnHttpError = false)
    {
        try
        {
            // Unlike the production calls, no role check is made before signing.
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + "dev/sign", configProfile, user, cancellationToken);

            // With throwOnHttpError a failed status raises SecureConfigHttpException carrying the
            // status and body; otherwise it is only logged and null is returned.
            if (throwOnHttpError)
            {
                await ThrowErrorIfExistsAsync(response);
            }
            else
            {
                await LogErrorIfExistsAsync(response);
            }

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SignedConfigProfileModel>(
                await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }
    
    /// <summary>
    /// DEV ONLY
    /// </summary>
    public static async Task<SignedConfigProfileModel?> DevLookupConfigProfile(int serialNumber, MachineFingerprint fingerprint, UserProfile user, CancellationToken cancellationToken, bool throwOnHttpError = false)
    {
        try
        {
            // Takes an int serial number, unlike the uint used by the other fingerprint calls.
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + $"dev/lookup/{serialNumber}", fingerprint, user, cancellationToken);

            if (throwOnHttpError)
            {
                await ThrowErrorIfExistsAsync(response);
            }
            else
            {
                await LogErrorIfExistsAsync(response);
            }

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SignedConfigProfileModel>(
                await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Will throw exception on unexpected error.
    /// </summary>
    public static async Task<SignedConfigProfileModel?> GetServiceModeConfigProfile(uint serialNumber, MachineFingerprint fingerprint, UserProfile userProfile, CancellationToken cancellationToken)
    {
        // No AssertAccessAndThrow here.

        try
        {
            // The path begins with "/", and _baseUrl already ends with one, so the resulting URL
            // contains a double slash.
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + $"/ServiceModeConfigProfile/{serialNumber}", fingerprint, userProfile, cancellationToken);
            await LogErrorIfExistsAsync(response);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SignedConfigProfileModel>(
                await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    /// <summary>
    /// Will throw exception on unexpected error.
    /// </summary>
    public static async Task<SignedConfigProfileModel?> GetQaStationServiceModeConfigProfile(byte deviceType, byte deviceVariant, MachineFingerprint fingerprint, UserProfile userProfile, CancellationToken cancellationToken)
    {
        // No AssertAccessAndThrow here.

        try
        {
            // Device type and variant are formatted as decimal bytes in the path.
            var response = await _client.PostJsonWithCredentialsAsync(_baseUrl + $"/ServiceModeConfigProfile/QaStation/{deviceType}/{deviceVariant}", fingerprint, userProfile, cancellationToken);
            await LogErrorIfExistsAsync(response);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<SignedConfigProfileModel>(
                await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    public static async Task<ReadMachineFingerprintModel?> ReadMachineFingerprintAsync(uint serialNumber, UserProfile userProfile, CancellationToken cancellationToken)
    {
        try
        {
            // Uses GET, so the serial number is the only input; the path also begins with "/"
            // after the slash-terminated base URL.
            var response = await _client.GetWithUserCredentialsAsync($"{_baseUrl}/Read/{serialNumber}", userProfile, cancellationToken);
            await LogErrorIfExistsAsync(response);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<ReadMachineFingerprintModel>(await response.Content.ReadAsStringAsync());
        }
        catch (Exception ex)
        {
            _logger.Error(ex);
            throw;
        }
    }

    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private static readonly HttpClient _client = HttpClientSingleton.GetInstance();
    private static string _baseUrl = "https://robotics-api.example/secureconfig/";
    /// <summary>
    /// CallerMemberName fills in the public method's name so log lines show which operation failed.
    /// </summary>
    private static async Task LogErrorIfExistsAsync(HttpResponseMessage httpResponseMessage, [CallerMemberName] string callingMethod = "")
    {
        if (!httpResponseMessage.IsSuccessStatusCode)
        {
            // Reads the error body for the log; callers that later read it again rely on content
            // being buffered.
            var responseString = await httpResponseMessage.Content.ReadAsStringAsync();
            _logger.Error($"{callingMethod} failed, status code={httpResponseMessage.StatusCode}, message={responseString}");
        }
    }

    /// <summary>
    /// Used only by the dev calls when the caller asks for failures to surface as exceptions.
    /// </summary>
    private static async Task ThrowErrorIfExistsAsync(HttpResponseMessage httpResponseMessage)
    {
        if (!httpResponseMessage.IsSuccessStatusCode)
        {
            var responseString = await httpResponseMessage.Content.ReadAsStringAsync();
            throw new SecureConfigHttpException(httpResponseMessage.StatusCode, responseString);
        }
    }
}
