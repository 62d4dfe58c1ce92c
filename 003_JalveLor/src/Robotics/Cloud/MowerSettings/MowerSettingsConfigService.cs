using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.Configuration;
using NLog;

namespace JalveLor.Robotics.Cloud.MowerSettings
{
    /// <summary>
    /// Provide service to interact with cloud mower setting API.
    /// Mower settings are used to save multiple predefined stettings  for different mowers.
    /// </summary>
    public static class MowerSettingsConfigService
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private static readonly HttpClient _client = HttpClientSingleton.GetInstance();
        /// <summary>
        /// Every method checks this role, each time at Read level, even for post and delete.
        /// </summary>
        private const string ProductionRoleName = "autocheck";

        /// <summary>
        /// Unlike the packet service, this base is kept without a trailing slash, because the
        /// methods join parts with "/" themselves.
        /// </summary>
        private static string _baseUrl = "https://cloud-api.example/mowersettings";

        /// <summary>
        /// Set a new base url for cloud
        /// </summary>
        /// <param name="newUrl"></param>
        public static void SetUrl(string newUrl)
        {
            if (newUrl.EndsWith("/"))
            {
                _baseUrl = newUrl.Substring(0, newUrl.Length - 1);
            }
            else
            {
                _baseUrl = newUrl;
            }
        }

        /// <summary>
        /// Upload a new settings config. You can upload a config for only one mower serial number.
        /// </summary>
        /// <param name="config">The settings config</param>
        /// <param name="user"></param>
        /// <param name="token"></param>
        /// <returns>Returns the new MowerSettingsConfig which was created. It also contains a new generated settings config id.</returns>
        /// <exception cref="MowerSettingsConfigHttpException">Returns the status code and the error message returned from api if there were any exceptions.</exception>
        /// <exception cref="UnauthorizedAccessException">Throws if the user don't have access to the url being called.</exception>
        public static async Task<MowerSettingsConfig> PostSettingsConfig(MowerSettingsConfig config, UserProfile user, CancellationToken token)
        {
            // Runs before the try, so an access failure reaches the caller without being logged
            // here.
            UserProfile.AssertAccessAndThrow(user, ProductionRoleName, RoleAccessLevel.Read);
            try
            {
                HttpResponseMessage httpResponseMessage = await _client.PostJsonWithCredentialsAsync(
                    _baseUrl ?? "",
                     config,
                    user,
                    token);

                // The error body is read once here and again below when building the exception;
                // this relies on the content being readable twice.
                await LogErrorIfExistsAsync(httpResponseMessage);
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseBody = await httpResponseMessage.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<MowerSettingsConfig>(responseBody);
                }

                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();
                // Thrown inside the try, so it is logged by the catch and then rethrown unchanged.
                throw new MowerSettingsConfigHttpException(httpResponseMessage.StatusCode, errorMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }            
        }

        /// <summary>
        /// Returns all MowerSettingsConfig for a specific mower. If no configs exists then empty list will be returned.
        /// </summary>
        /// <param name="serialNumber">Mower serial number</param>
        /// <param name="user"></param>
        /// <param name="token"></param>
        /// <returns>A list of MowerSettingsConfig</returns>
        public static async Task<IEnumerable<MowerSettingsConfig>> GetSettingsForMower(int serialNumber, UserProfile user, CancellationToken token)
        {
            UserProfile.AssertAccessAndThrow(user, ProductionRoleName, RoleAccessLevel.Read);
            try
            {
                HttpResponseMessage httpResponseMessage = await _client.GetWithUserCredentialsAsync($"{_baseUrl}/{serialNumber}",
                    user,
                    token);
                await LogErrorIfExistsAsync(httpResponseMessage);
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseBody = await httpResponseMessage.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<IEnumerable<MowerSettingsConfig>>(responseBody);
                }

                // A missing mower is reported as an empty list rather than an error, so callers
                // never get null for 404. The log line above is still written for it.
                if(httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
                {
                    // A success body of "null" still deserializes to null, so null is possible on
                    // the success path.
                    return new List<MowerSettingsConfig>();
                }    

                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();
                throw new MowerSettingsConfigHttpException(httpResponseMessage.StatusCode, errorMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Returns a specific setting using the mower serial number and it's packet id. If nothing were found then null will be returned.
        /// </summary>
        /// <param name="serialNumber">Mower serial number</param>
        /// <param name="id">Mower setting id</param>
        /// <param name="user"></param>
        /// <param name="token"></param>
        /// <returns>MowerSettingsConfig</returns>
        public static async Task<MowerSettingsConfig> GetSettingForMowerById(int serialNumber, string id, UserProfile user, CancellationToken token)
        {
            UserProfile.AssertAccessAndThrow(user, ProductionRoleName, RoleAccessLevel.Read);
            try
            {
                HttpResponseMessage httpResponseMessage = await _client.GetWithUserCredentialsAsync($"{_baseUrl}/{serialNumber}/{id}",
                    user,
                    token);
                await LogErrorIfExistsAsync(httpResponseMessage);
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var responseBody = await httpResponseMessage.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<MowerSettingsConfig>(responseBody);
                }

                // Here 404 maps to null, not an exception; any other non-success status throws.
                if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();
                throw new MowerSettingsConfigHttpException(httpResponseMessage.StatusCode, errorMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Delete a specific settings packet with the mower serial number and it's packet id.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="serialNumber">Mower serial number</param>
        /// <param name="id">Mower setting id</param>
        /// <param name="token"></param>
        /// <returns>Returns true if the deletion was successful</returns>
        /// <exception cref="UnauthorizedAccessException">Throws if the user don't have access to the url being called.</exception>
        public static async Task<bool> DeleteSettingForMower(int serialNumber, string id, UserProfile user, CancellationToken token)
        {
            UserProfile.AssertAccessAndThrow(user, ProductionRoleName, RoleAccessLevel.Read);
            try
            {
                // The id is inserted without escaping into "{base}/{serialNumber}/{id}".
                HttpResponseMessage httpResponseMessage = await _client.DeleteWithUserCredentialsAsync($"{_baseUrl}/{serialNumber}/{id}",
                    user,
                    token);
                await LogErrorIfExistsAsync(httpResponseMessage);
                // Never returns false: a failure either throws MowerSettingsConfigHttpException or
                // rethrows the transport exception.
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return true;
                }

                var errorMessage = await httpResponseMessage.Content.ReadAsStringAsync();
                throw new MowerSettingsConfigHttpException(httpResponseMessage.StatusCode, errorMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name, so log lines name the public method.
        /// Passing this argument explicitly would override that name.
        /// </summary>
        private static async Task LogErrorIfExistsAsync(HttpResponseMessage httpResponseMessage,
                                                        [CallerMemberName] string callingMethod = "")
        {
            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                var responseBody = await httpResponseMessage.Content.ReadAsStringAsync();
                _logger.Error($"{callingMethod} failed, status code={httpResponseMessage.StatusCode}, message={responseBody}");
            }
        }
    }
}
