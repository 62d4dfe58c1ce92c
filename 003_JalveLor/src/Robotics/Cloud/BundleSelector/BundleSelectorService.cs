/*
 * Looks up, over HTTP, the bundle that matches a device: firmware, Lona, external software or
 * classic firmware, the last returning a collection. Each public method puts an endpoint path
 * under the configured base URL and appends a query string built by
 * CreateFormattedUrlFromArguments. It then sends an authenticated GET through the shared
 * HttpClient, checks the response and deserializes the JSON body with BundleMatchJsonConverter.
 * Every method handles failure the same way: the exception is logged with the full URL, then
 * rethrown only when throwException is true, and otherwise null is returned.
 */
using Newtonsoft.Json;
using NLog;
using System.Net.Http;
using System.Runtime.CompilerServices;
using JalveLor.Bundle;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.RollOutManagement;
using JalveLor.Robotics.RollOutManagement;

namespace JalveLor.Robotics.Cloud.BundleSelector
{
    /// <summary>
    /// Holds no per-request state; the only shared data are the injected client, base URL and
    /// logger, all set once in the constructor.
    /// </summary>
    public class BundleSelectorService : IBundleSelectorService
    {
        /// <summary>
        /// Supplied by the caller and only used here to send requests; this class never disposes
        /// it.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Base address with no trailing slash; each method appends "/endpoint?" directly, so a
        /// trailing slash here would produce a double slash.
        /// </summary>
        private readonly string _bundleStorageUrl;

        /// <summary>
        /// NLog's GetCurrentClassLogger gives a logger named after this class, so failures from
        /// every lookup method share one log source.
        /// </summary>
        private readonly ILogger _logger;

        public BundleSelectorService(HttpClient client,  string bundleStorageUrl = "https://bundles.example/bundleselection/v1")
        {
            _client = client;
            _bundleStorageUrl = bundleStorageUrl;

            _logger = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Looks up firmware by serial number alone. branch is always null here, so only bundleType
        /// narrows the query. Returns null when the call fails and throwException is false, or when
        /// the body is the JSON literal null.
        /// </summary>
        public async Task<BundleMatch?> GetMatchingFirmwareBundleForDeviceAsync(
            uint serialNumber, string? bundleType, BundleState minBundleState, BundleState minWhiteListState,
            EnvironmentType rolloutEnvironment, IUserCredentials userCredentials, CancellationToken cancellationToken, bool noCache = false,
            bool throwException = false)
        {
            // The URL is built before the try block so that the catch can put the exact request
            // URL in the log message.
            var urlWithQueryArgs = $"{_bundleStorageUrl}/firmware/lookupbyserial?" +
                                   CreateFormattedUrlFromArguments(
                                       serialNumber: serialNumber,
                                       bundleType: bundleType,
                                       branch: null,
                                       minBundleState: minBundleState,
                                       minWhiteListState: minWhiteListState,
                                       rolloutEnvironment: rolloutEnvironment,
                                       noCache: noCache);

            // The catch takes any exception, including OperationCanceledException from the token.
            // A cancelled lookup is therefore logged and reported as null unless throwException is
            // set.
            try
            {
                var bundleMatchResponse = await _client.GetWithUserCredentialsAsync(urlWithQueryArgs, userCredentials, cancellationToken);
                // Runs before the body is read, so an unsuccessful status is meant to reach the
                // catch instead of being parsed as a match.
                await bundleMatchResponse.AssertSuccessfulResponseAsync();

                var responseString = await bundleMatchResponse.Content.ReadAsStringAsync();

                // The custom converter is passed on every call; the same converter is also used
                // for the collection endpoints.
                return JsonConvert.DeserializeObject<BundleMatch>(responseString,
                    new BundleMatchJsonConverter());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Failed to get matching {bundleType} for device {serialNumber} using url: {urlWithQueryArgs}");

                // A bare throw rethrows the caught exception with its original stack trace, after
                // the error has already been logged.
                if (throwException)
                {
                    throw;
                }
            }

            // Reached only after a swallowed exception, since every successful path returns from
            // inside the try.
            return null;
        }

        /// <summary>
        /// Same flow as the firmware lookup, but against the "lona" endpoint. bundleType is forced
        /// to null here and branch is passed through instead.
        /// </summary>
        public async Task<BundleMatch?> GetMatchingLonaBundleForDeviceAsync(uint serialNumber, string? branch, BundleState minBundleState,
            BundleState minWhiteListState, EnvironmentType rolloutEnvironment, IUserCredentials userCredentials, CancellationToken cancellationToken,
            bool noCache = false, bool throwException = false)
        {
            var urlWithQueryArgs = $"{_bundleStorageUrl}/lona?" +
                                   CreateFormattedUrlFromArguments(
                                       serialNumber: serialNumber,
                                       bundleType: null,
                                       branch: branch,
                                       minBundleState: minBundleState,
                                       minWhiteListState: minWhiteListState,
                                       rolloutEnvironment: rolloutEnvironment,
                                       noCache: noCache);

            try
            {
                var bundleMatchResponse = await _client.GetWithUserCredentialsAsync(urlWithQueryArgs, userCredentials, cancellationToken);
                await bundleMatchResponse.AssertSuccessfulResponseAsync();

                var responseString = await bundleMatchResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<BundleMatch>(responseString,
                    new BundleMatchJsonConverter());
            }
            catch (Exception ex)
            {
                _logger.Error(ex,
                    $"Failed to get matching Lona bundle for device {serialNumber} using url: {urlWithQueryArgs}");

                if (throwException)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// The only serial-based lookup that forwards both branch and bundleType; each one is
        /// dropped from the query when it is null or empty.
        /// </summary>
        public async Task<BundleMatch?> GetMatchingExternalSoftwareBundleForDeviceAsync(
            uint serialNumber, string? branch, string? bundleType,
            BundleState minBundleState,
            BundleState minWhiteListState,
            EnvironmentType rolloutEnvironment,
            IUserCredentials userCredentials, CancellationToken cancellationToken,
            bool noCache = false, bool throwException = false)
        {
            var urlWithQueryArgs = $"{_bundleStorageUrl}/externalsoftwares?" +
                                   CreateFormattedUrlFromArguments(
                                       serialNumber: serialNumber,
                                       bundleType: bundleType,
                                       branch: branch,
                                       minBundleState: minBundleState,
                                       minWhiteListState: minWhiteListState,
                                       rolloutEnvironment: rolloutEnvironment,
                                       noCache: noCache);

            try
            {
                var bundleMatchResponse =
                    await _client.GetWithUserCredentialsAsync(urlWithQueryArgs, userCredentials, cancellationToken);
                await bundleMatchResponse.AssertSuccessfulResponseAsync();

                var responseString = await bundleMatchResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<BundleMatch>(responseString,
                    new BundleMatchJsonConverter());
            }
            catch (Exception ex)
            {
                _logger.Error(ex,
                    $"Failed to get matching {bundleType} for device {serialNumber} using url: {urlWithQueryArgs}");

                if (throwException)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns every matching classic firmware bundle rather than a single match. The query
        /// carries only the serial number, the states, the environment and noCache.
        /// </summary>
        public async Task<IReadOnlyCollection<BundleMatch>?>
            GetMatchingClassicFirmwareBundlesForDeviceAsync(
                uint serialNumber, BundleState minBundleState, BundleState minWhiteListState,
                EnvironmentType rolloutEnvironment, IUserCredentials userCredentials, CancellationToken cancellationToken,
                bool noCache = false, bool throwException = false)
        {
            var urlWithQueryArgs = $"{_bundleStorageUrl}/classic/lookupbyserial?" +
                                   CreateFormattedUrlFromArguments(
                                       serialNumber: serialNumber,
                                       bundleType: null,
                                       branch: null,
                                       minBundleState: minBundleState,
                                       minWhiteListState: minWhiteListState,
                                       rolloutEnvironment: rolloutEnvironment,
                                       noCache: noCache);

            try
            {
                var bundleMatchResponse =
                    await _client.GetWithUserCredentialsAsync(urlWithQueryArgs, userCredentials, cancellationToken);
                await bundleMatchResponse.AssertSuccessfulResponseAsync();

                var responseString = await bundleMatchResponse.Content.ReadAsStringAsync();

                // The response is expected to be a JSON array, deserialized straight into the
                // read-only collection type with the same converter.
                return JsonConvert.DeserializeObject<IReadOnlyCollection<BundleMatch>>(responseString,
                    new BundleMatchJsonConverter());
            }
            catch (Exception ex)
            {
                _logger.Error(ex,
                    $"Failed to get matching classic firmware bundles for device {serialNumber} using url: {urlWithQueryArgs}");

                if (throwException)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike the lookupbyserial variant, this sends device attributes along with the serial.
        /// deviceType and deviceVariant are non-nullable, so they always appear in the query.
        /// deviceGroup, productNumber and boardTypes appear only when they are set.
        /// </summary>
        public async Task<BundleMatch?> GetMatchingFirmwareBundleAsync(
            uint serialNumber, byte deviceType, byte deviceVariant, byte? deviceGroup, IReadOnlyCollection<string>? boardTypes,
            string? bundleType,
            BundleState minBundleState,
            BundleState minWhiteListState,
            EnvironmentType rolloutEnvironment,
            IUserCredentials userCredentials,
            CancellationToken cancellationToken,
            string? productNumber = null,
            bool noCache = false,
            bool throwException = false)
        {
            var urlWithQueryArgs = $"{_bundleStorageUrl}/firmware?" +
                                   CreateFormattedUrlFromArguments(
                                       serialNumber: serialNumber,
                                       bundleType: bundleType,
                                       branch: null,
                                       minBundleState: minBundleState,
                                       minWhiteListState: minWhiteListState,
                                       rolloutEnvironment: rolloutEnvironment,
                                       deviceType: deviceType,
                                       deviceVariant: deviceVariant,
                                       deviceGroup: deviceGroup,
                                       productNumber: productNumber,
                                       boardTypes: boardTypes,
                                       noCache: noCache);

            try
            {
                var bundleMatchResponse =
                    await _client.GetWithUserCredentialsAsync(urlWithQueryArgs, userCredentials, cancellationToken);
                await bundleMatchResponse.AssertSuccessfulResponseAsync();

                var responseString = await bundleMatchResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<BundleMatch>(responseString,
                    new BundleMatchJsonConverter());
            }
            catch (Exception ex)
            {
                _logger.Error(ex,
                    $"Failed to get matching {bundleType} for device {serialNumber} using url: {urlWithQueryArgs}");

                if (throwException)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Classic counterpart of GetMatchingFirmwareBundleAsync: the device attributes are the
        /// same, but there is no bundleType or branch, and the result is a collection.
        /// </summary>
        public async Task<IReadOnlyCollection<BundleMatch>?> GetMatchingClassicFirmwareBundles(
            uint serialNumber, byte deviceType, byte deviceVariant, byte? deviceGroup, IReadOnlyCollection<string>? boardTypes,
            BundleState minBundleState,
            BundleState minWhiteListState,
            EnvironmentType rolloutEnvironment,
            IUserCredentials userCredentials,
            CancellationToken cancellationToken,
            string? productNumber = null,
            bool noCache = false,
            bool throwException = false)
        {
            var urlWithQueryArgs = $"{_bundleStorageUrl}/classic?" +
                                   CreateFormattedUrlFromArguments(
                                       serialNumber: serialNumber,
                                       bundleType: null,
                                       branch: null,
                                       minBundleState: minBundleState,
                                       minWhiteListState: minWhiteListState,
                                       rolloutEnvironment: rolloutEnvironment,
                                       deviceType: deviceType,
                                       deviceVariant: deviceVariant,
                                       deviceGroup: deviceGroup,
                                       productNumber: productNumber,
                                       boardTypes: boardTypes,
                                       noCache: noCache);

            try
            {
                var bundleMatchResponse =
                    await _client.GetWithUserCredentialsAsync(urlWithQueryArgs, userCredentials, cancellationToken);
                await bundleMatchResponse.AssertSuccessfulResponseAsync();

                var responseString = await bundleMatchResponse.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<IReadOnlyCollection<BundleMatch>>(responseString,
                    new BundleMatchJsonConverter());
            }
            catch (Exception ex)
            {
                _logger.Error(ex,
                    $"Failed to get matching classic firmware bundles for device {serialNumber} using url: {urlWithQueryArgs}");

                if (throwException)
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the query string without the leading "?", which each caller already puts after
        /// its endpoint path. Five arguments are always present; the optional ones follow in a
        /// fixed order, and each is added only when it has a value.
        /// </summary>
        private string CreateFormattedUrlFromArguments(uint serialNumber, string? bundleType, string? branch,
            BundleState minBundleState, BundleState minWhiteListState, EnvironmentType rolloutEnvironment, byte? deviceType = null,
            byte? deviceVariant = null, byte? deviceGroup = null, string? productNumber = null,
            IReadOnlyCollection<string>? boardTypes = null, bool noCache = false)
        {
            // The enums interpolate as their ToString names, and the bool as "True" or "False".
            // For example, serialNumber 1234 with noCache false yields
            // "serialNumber=1234&…&noCache=False" as the first five pairs.
            var urlArgs = new List<string>
            {
                $"serialNumber={serialNumber}",
                $"minBundleState={minBundleState}",
                $"minWhiteListState={minWhiteListState}",
                $"rolloutEnvironment={rolloutEnvironment}",
                $"noCache={noCache}"
            };

            // IsNullOrEmpty means an empty bundleType is omitted, just like null, so the server
            // never receives "bundleType=".
            if (!string.IsNullOrEmpty(bundleType))
            {
                urlArgs.Add("bundleType=" + bundleType);
            }

            if (!string.IsNullOrEmpty(branch))
            {
                urlArgs.Add("branch=" + branch);
            }

            // Nullable bytes interpolate their numeric value. Because of the null check,
            // deviceType 0 is still sent as "deviceType=0", while null leaves the pair out.
            if (deviceType != null)
            {
                urlArgs.Add($"deviceType={deviceType}");
            }

            if (deviceVariant != null)
            {
                urlArgs.Add($"deviceVariant={deviceVariant}");
            }

            if (deviceGroup != null)
            {
                urlArgs.Add($"deviceGroup={deviceGroup}");
            }

            if (!string.IsNullOrEmpty(productNumber))
            {
                urlArgs.Add("productNumber=" + productNumber);
            }

            // Each board type becomes its own repeated key. For example, ["A","B"] appends
            // "boardTypes=A" and then "boardTypes=B"; an empty collection adds nothing.
            if (boardTypes != null && boardTypes.Count > 0)
            {
                foreach (var boardType in boardTypes)
                {
                    urlArgs.Add("boardTypes=" + boardType);
                }
            }

            // Pairs are joined with "&" in insertion order. For example, the fixed five pairs,
            // then "deviceType=5", then "boardTypes=A" give
            // "serialNumber=…&noCache=False&deviceType=5&boardTypes=A".
            return string.Join("&", urlArgs) ?? "";
        }

    }
}
