/*
 * Static client for a proxy service that fronts external APIs: RTK contract activation, mower-name
 * lookup and update, and map images. Every call joins a route to the shared static base URL, sends
 * it through the shared HttpClient with userProfile for credentials, and deserializes the JSON
 * body on success. Failures follow the throwOnException flag: false gives null or false, and true
 * throws JalveLorHttpException for a non-success status. Caught exceptions are logged, but a
 * non-success status with the flag false returns without logging. GetQueryParamsFrom turns
 * GoogleMapsParameters into the query string for both map routes.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.External;

namespace JalveLor.Robotics.Cloud.ExternalServicesProxy
{
    public static class ExternalServicesProxyService
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every method and never disposed in this class.
        /// </summary>
        private static readonly HttpClient _client = HttpClientSingleton.GetInstance();

        /// <summary>
        /// Static and mutable: SetUrl changes it for every later call from any caller.
        /// </summary>
        private static string _baseUrl = "https://proxy.vendor.example/externalproxy";

        public static void SetUrl(string newUrl)
        {
            // Drops one trailing slash because each route begins with "/". Example: "x/" becomes
            // "x", while "x//" keeps one slash. newUrl must not be null.
            _baseUrl = newUrl.EndsWith("/") ? newUrl.Remove(newUrl.Length - 1, 1) : newUrl;
        }

        public static async Task<ActivateContractResponse> ActivateRTKContract(uint serialNumber, UserProfile userProfile,
            CancellationToken cancellationToken, bool throwOnException = false)
        {
            try
            {
                // POST with no body; the serial number is carried in the route.
                var serviceUri = $"{_baseUrl}/eposdirect/serialnumber/{serialNumber}/contract/active";
                var httpResponse =
                    await _client.PostWithCredentialsAsync(serviceUri, null, userProfile, cancellationToken);
                // With the flag set, the thrown exception is caught below, logged and rethrown.
                if (!httpResponse.IsSuccessStatusCode)
                {
                    if (throwOnException)
                    {
                        throw await JalveLorHttpException.CreateFromResponseAsync(httpResponse);
                    }

                    return null;
                }

                var responseStream = await httpResponse.Content.ReadAsStreamAsync();
                var rtkResponse = responseStream.DeserializeJsonStream<ActivateContractResponse>();
                return rtkResponse;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                if (throwOnException)
                {
                    throw;
                }

                return null;
            }
        }

        /// <summary>
        /// Look up IPR name using ExternalProxy API
        /// </summary>
        /// <param name="serialNumber"> Serial number of the mower</param>
        /// <param name="userProfile"> Provided to authenticate with the ExternalProxy</param>
        /// <param name="throwOnException"> Throw if server responds with error, by default return null instead</param>
        /// <returns>Lookup response containing Mower name if Success, otherwise null</returns>
        /// <exception cref="JalveLorHttpException"> Only thrown if 'throwOnException' = true</exception>
        public static async Task<MinimalIprRecord> LookupIprMowerName(uint serialNumber, UserProfile userProfile,
            CancellationToken cancellationToken,
            bool throwOnException = false)
        {
            try
            {
                var serviceUri = $"{_baseUrl}/ipr/mowername/{serialNumber}";
                var httpResponse =
                    await _client.GetWithUserCredentialsAsync(serviceUri, userProfile, cancellationToken);
                if (!httpResponse.IsSuccessStatusCode)
                {
                    if (throwOnException)
                    {
                        throw await JalveLorHttpException.CreateFromResponseAsync(httpResponse);
                    }

                    return null;
                }

                var responseStream = await httpResponse.Content.ReadAsStreamAsync();
                return responseStream.DeserializeJsonStream<MinimalIprRecord>();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                if (throwOnException)
                {
                    throw;
                }

                return null;
            }
        }

        public static async Task<MinimalIprRecord[]> GetAllMowerNames(UserProfile userProfile,
            CancellationToken cancellationToken,
            bool throwOnException = false)
        {
            try
            {
                // The "all" route returns an array with one record per mower instead of a single
                // record.
                var serviceUri = _baseUrl + "/ipr/mowername/all";
                var httpResponse =
                    await _client.GetWithUserCredentialsAsync(serviceUri, userProfile, cancellationToken);
                if (!httpResponse.IsSuccessStatusCode)
                {
                    if (throwOnException)
                    {
                        throw await JalveLorHttpException.CreateFromResponseAsync(httpResponse);
                    }

                    return null;
                }

                var responseStream = await httpResponse.Content.ReadAsStreamAsync();
                var mowerNames = responseStream.DeserializeJsonStream<MinimalIprRecord[]>();
                return mowerNames;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                if (throwOnException)
                {
                    throw;
                }

                return null;
            }
        }

        public static async Task<bool> UpdateMowerName(string iprId, string newName, UserProfile userProfile,
            CancellationToken cancellationToken,
            bool throwOnException = false)
        {
            try
            {
                // Checked inside the try, so with throwOnException false an empty name is logged
                // and false is returned instead of an exception.
                if (string.IsNullOrEmpty(newName))
                {
                    throw new JalveLorInvalidOperationException("Can't update mower name to empty string / null");
                }

                var serviceUri = _baseUrl + "/ipr/mowername/" + iprId;
                var httpResponse =
                    await _client.PutJsonWithCredentialsAsync(serviceUri, newName, userProfile, cancellationToken);
                // Without the flag a failed status is not thrown; the returned boolean reports it.
                if (!httpResponse.IsSuccessStatusCode && throwOnException)
                {
                    throw await JalveLorHttpException.CreateFromResponseAsync(httpResponse);
                }

                return httpResponse.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                if (throwOnException)
                {
                    throw;
                }

                return false;
            }
        }

        /// <summary>
        /// The two public map methods differ only in the proxy route they pass to
        /// GetGoogleMapsImageAsync.
        /// </summary>
        public static Task<Stream> GetGoogleMapsImageForAutoCheckAsync(GoogleMapsParameters parameters,
            UserProfile userProfile,
            CancellationToken cancellationToken, bool throwOnException = false)
        {
            return GetGoogleMapsImageAsync(_baseUrl + "/googlemaps/autocheck", parameters, userProfile,
                cancellationToken, throwOnException);
        }

        public static Task<Stream> GetGoogleMapsImageForMowerLookupAsync(GoogleMapsParameters parameters,
            UserProfile userProfile,
            CancellationToken cancellationToken, bool throwOnException = false)
        {
            return GetGoogleMapsImageAsync(_baseUrl + "/googlemaps/mowerlookup", parameters, userProfile,
                cancellationToken, throwOnException);
        }

        internal static Dictionary<string, string> GetQueryParamsFrom(GoogleMapsParameters gmParameters)
        {
            // Invariant culture keeps a dot as the decimal separator. Example: latitude 57.7 and
            // longitude 11.97 give "57.7,11.97" even under a comma-decimal culture, and width 640
            // with height 480 gives size "640x480".
            Dictionary<string, string> output = new Dictionary<string, string>
            {
                ["center"] = string.Format(CultureInfo.InvariantCulture, "{0},{1}", gmParameters.Latitude,
                    gmParameters.Longitude),
                ["zoom"] = $"{gmParameters.Zoom}",
                ["size"] = $"{gmParameters.Width}x{gmParameters.Height}"
            };

            // Optional keys are added only when set. Scale is sent as its enum's underlying
            // integer, while Format and MapType are sent as lowercased enum names.
            if (gmParameters.Scale.HasValue)
            {
                output["scale"] = $"{(int)gmParameters.Scale.Value}";
            }

            if (gmParameters.Format.HasValue)
            {
                output["format"] = gmParameters.Format.Value.ToString().ToLower();
            }

            if (gmParameters.MapType.HasValue)
            {
                output["maptype"] = gmParameters.MapType.Value.ToString().ToLower();
            }

            // Null or empty strings leave the language, region and markers keys out entirely.
            if (!string.IsNullOrEmpty(gmParameters.Language))
            {
                output["language"] = gmParameters.Language;
            }

            if (!string.IsNullOrEmpty(gmParameters.Region))
            {
                output["region"] = gmParameters.Region;
            }

            if (!string.IsNullOrEmpty(gmParameters.Markers))
            {
                output["markers"] = gmParameters.Markers;
            }

            return output;
        }

        private static async Task<Stream> GetGoogleMapsImageAsync(string urlRoute, GoogleMapsParameters parameters,
            UserProfile userProfile,
            CancellationToken cancellationToken, bool throwOnException = false)
        {
            try
            {

                var gmQueryParams = GetQueryParamsFrom(parameters);
                // Pairs are joined as key=value with "&" in the dictionary's enumeration order.
                var queryParamsString = string.Join("&", gmQueryParams.Select(x => x.Key + "=" + x.Value));
                var urlString = urlRoute + "?" + queryParamsString;
                var response = await _client.GetWithUserCredentialsAsync(urlString, userProfile, cancellationToken);
                
                if (!response.IsSuccessStatusCode)
                {
                    if (throwOnException)
                    {
                        // Unlike the other calls, this builds the exception from the reason phrase
                        // and status code rather than through CreateFromResponseAsync.
                        throw new JalveLorHttpException("Failed to get Google Map image.\nReason: " + response.ReasonPhrase
                            , response.StatusCode, null);
                    }

                    return null;
                }

                // The open response stream is handed to the caller, who must dispose it.
                var responseStream = await response.Content.ReadAsStreamAsync();
                return responseStream;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                if (throwOnException)
                {
                    throw;
                }

                return null;
            }
        }
    }

    #region Models

    public class GoogleMapsParameters
    {
        private uint _zoom;
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>
        /// Values above 21 are stored as 21; for example, setting Zoom to 25 reads back as 21.
        /// </summary>
        public uint Zoom
        {
            get => _zoom;
            set => _zoom = value > 21 ? 21 : value;
        }

        public uint Width { get; set; }
        public uint Height { get; set; }
        public GoogleMapsImageScale? Scale { get; set; }
        public GoogleMapsImageFormat? Format { get; set; }
        public GoogleMapsMapType? MapType { get; set; }
        public string Language { get; set; }
        public string Region { get; set; }
        public string Markers { get; set; }
    }

    /// <summary>
    /// Shape deserialized from the proxy's mower-name lookups, one per mower in the list call.
    /// </summary>
    public class MinimalIprRecord
    {
        public string IprId { get; set; }
        public uint SerialNumber { get; set; }
        public string Name { get; set; }
    }
    #endregion
}
