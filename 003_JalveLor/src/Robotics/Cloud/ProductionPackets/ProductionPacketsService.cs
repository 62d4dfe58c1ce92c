/*
 * Static async calls that list, upload, update, delete and publish production packets in the cloud
 * for a given user profile. Each call builds its address from the shared _baseUrl, which SetUrl
 * can replace. Requests go through the HttpClient taken from HttpClientSingleton, using extension
 * methods that attach the user's credentials. These methods make no UserProfile access check of
 * their own. Non-success statuses and caught exceptions, including cancellation, are logged and
 * reported as null for the list call or false for the others, rather than rethrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using JalveLor.Robotics.Cloud.Authentication;
using System.Threading;
using System.Threading.Tasks;
using NLog;
namespace JalveLor.Robotics.Cloud.ProductionPackets
{
    public static class ProductionPacketsService
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private static readonly HttpClient _client = HttpClientSingleton.GetInstance();
        /// <summary>
        /// Ends in a slash, because every request appends a relative path such as "packets"
        /// directly to it.
        /// </summary>
        private static string _baseUrl = "https://cloud-api.example/productionpackets/";

        public static void SetUrl(string url)
        {
            _baseUrl = url.EndsWith("/") ? url : url + "/";
        }

        /// <summary>
        /// Get all production packets.
        /// </summary>
        /// <param name="userProfile"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Returns all production packets in an IEnumerable</returns>
        public static async Task<IEnumerable<ProductionPacket>> GetAllProductionPacketsAsync(UserProfile userProfile, CancellationToken cancellationToken)
        {
            try
            {
                // Listing reads the same "packets" path that upload posts to.
                HttpResponseMessage responseMessage = await _client.GetWithUserCredentialsAsync(_baseUrl + "packets", userProfile, cancellationToken);
                if (responseMessage.IsSuccessStatusCode)
                {
                    var responseBody = await responseMessage.Content.ReadAsStringAsync();
                    // A body of "null" or an empty body also deserializes to null, so a null
                    // result does not always mean the request failed.
                    return JsonConvert.DeserializeObject<IEnumerable<ProductionPacket>>(responseBody);
                }
                else
                {
                    // The error body is read only for the log, and the caller gets back just null.
                    var responseBody = await responseMessage.Content.ReadAsStringAsync();
                    _logger.Error($"{nameof(GetAllProductionPacketsAsync)} failed: {responseMessage.StatusCode}, {responseBody}");
                }
            }
            catch(Exception e)
            {
                _logger.Error(e);
            }
            // Reached after a non-success status or after a caught exception, including
            // cancellation through cancellationToken.
            return null;
        }

        /// <summary>
        /// Upload a new production packet
        /// </summary>
        /// <param name="productionPacket"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Returns true if upload was successful. Othervise false.</returns>
        public static async Task<bool> UploadProductionPacketAsync(ProductionPacket productionPacket, UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                // Posts the whole packet as JSON. The server assigns no new id here that this
                // method returns.
                HttpResponseMessage responseMessage = await _client.PostJsonWithCredentialsAsync(_baseUrl + "packets", productionPacket, user, cancellationToken);
                if (responseMessage.IsSuccessStatusCode)
                {
                    _logger.Info("Successfully uploaded production packet: {0}. Id: {1}", productionPacket.Name, productionPacket.Id);
                    return true;
                }
                // Only the status code is logged for a failure. The response body is not read.
                _logger.Error("Failed to upload production packet: {0}. Id: {1}. Reason: {2}", productionPacket.Name, productionPacket.Id, responseMessage.StatusCode);
            }
            catch (Exception e)
            {
                // productionPacket must be non-null, because its Name and Id are read in the
                // success log, the failure log and this log alike.
                _logger.Error(e, "Caught exception when trying to upload production packet: {0}. Id: {1}.", productionPacket.Name, productionPacket.Id);
            }
            // False covers both a non-success status and a caught exception, so callers cannot
            // tell the two apart.
            return false;
        }

        /// <summary>
        /// Update existing production packet
        /// </summary>
        /// <param name="productionPacket"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Returns true when update was successful. Othervise false.</returns>
        public static async Task<bool> UpdateProductionPacketAsync(ProductionPacket productionPacket, UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                // Sends a PATCH to "packets/" plus the packet's own Id, so that Id selects which
                // stored packet changes. For example, an Id of "abc" targets the base URL plus
                // "packets/abc".
                HttpResponseMessage responseMessage = await _client.PatchJsonWithCredentialsAsync(_baseUrl + "packets/" + productionPacket.Id, productionPacket, user, cancellationToken);
                if (responseMessage.IsSuccessStatusCode)
                {
                    _logger.Info("Successfully updated production packet: {0}. Id: {1}", productionPacket.Name, productionPacket.Id);
                    return true;
                }
                _logger.Error("Failed to update production packet: {0}. Id: {1}. Reason: {2}", productionPacket.Name, productionPacket.Id, responseMessage.StatusCode);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Caught exception when trying to update production packet: {0}. Id: {1}.", productionPacket.Name, productionPacket.Id);
            }
            // As with upload, the status code, not the response body, is the only failure detail
            // that is logged.
            return false;
        }

        /// <summary>
        /// Delete existing production packet.
        /// </summary>
        /// <param name="productionPacketId"></param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Returns true when deletion was successful. Othervise false.</returns>
        public static async Task<bool> DeleteProductionPacketAsync(string productionPacketId, UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                // The id is concatenated into the path as given, with no encoding.
                HttpResponseMessage responseMessage = await _client.DeleteWithUserCredentialsAsync(_baseUrl + "packets/" + productionPacketId, user, cancellationToken);
                if (responseMessage.IsSuccessStatusCode)
                {
                    _logger.Info("Successfully deleted production packet: {0}", productionPacketId);
                    return true;
                }
                _logger.Error("Failed to delete production packet: {0}. Reason: {1}", productionPacketId, responseMessage.StatusCode);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Caught exception when trying to delete production packet: {0}.", productionPacketId);
            }
            return false;
        }

        /// <summary>
        /// Publish new version of production packet. There will be only 10 versions proved history and when 11th version is published then the first version in list will be removed.
        /// </summary>
        /// <param name="productionPacketId"></param>
        /// <param name="publishInfo">Info of packet.</param>
        /// <param name="user"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>Returns true if publishing was successful. Othervise false.</returns>
        public static async Task<bool> PublishProductionPacketAsync(string productionPacketId, ProductionPacketPublishInfo publishInfo, UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                // Posts publishInfo rather than the packet to "packets/publish/" plus the id, so
                // the packet is named only by its id here.
                HttpResponseMessage responseMessage = await _client.PostJsonWithCredentialsAsync(_baseUrl + "packets/publish/" + productionPacketId, publishInfo, user, cancellationToken);
                if (responseMessage.IsSuccessStatusCode)
                {
                    _logger.Info("Successfully published production packet: {0}, version {1}.", productionPacketId, publishInfo.Version);
                    return true;
                }
                // publishInfo must be non-null, because its Version is read in every log line of
                // this method.
                _logger.Error("Failed to publish production packet: Id: {0}, version: {1}. Reason: {2}", productionPacketId, publishInfo.Version, responseMessage.StatusCode);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Caught exception when trying to publish production packet: {0}, version {1}.", productionPacketId, publishInfo.Version);
            }
            // False is returned after either a rejected publish or a caught exception.
            return false;
        }
    }
}
