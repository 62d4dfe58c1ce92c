/*
 * Static client for the cloud mower clone service. Each call builds a URL from the shared
 * _baseUrl, sends it through the shared HttpClient with the user's credentials, and maps the
 * response. Failed statuses are logged by LogErrorIfExistsAsync under the caller's name. Depending
 * on the method, a failure then gives false, null or an empty list on 404, or a
 * MowerCloneHttpException built from the response. Exceptions are logged and rethrown, except in
 * the private download helper, which swallows them unless throwException is set. SetUrl changes
 * _baseUrl for every later call.
 */
using Newtonsoft.Json;
using NLog;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.MowerClones
{
	public static class MowerCloneService
	{
        /// <summary>
        /// Multipart part name that PostMowerCloneAsync gives the uploaded file.
        /// </summary>
        private const string FileHttpContentName = "mowerCloneFile";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// One client instance, taken from HttpClientSingleton, shared by every call in this class.
        /// </summary>
        private static readonly HttpClient _client = HttpClientSingleton.GetInstance();
        /// <summary>
        /// Read afresh by each call, so a SetUrl call affects all requests made after it.
        /// </summary>
        private static string _baseUrl = "https://cloud-api.example/mowerclones";           

        /// <summary>
        /// Sets the URL use in all service calls
        /// </summary>
        public static void SetUrl(string newUrl)
        {
            _baseUrl = newUrl;

            // remove trailing "/"
            if (_baseUrl.EndsWith("/"))
            {
                // Only one trailing slash is removed, so "host/api/" becomes "host/api" and the
                // paths appended later, which start with "/", do not double it; "host/api//" would
                // still keep one slash.
                _baseUrl = _baseUrl.Substring(0, _baseUrl.Length - 1);
            }       
        }


        /// <summary>
        /// Sends the metadata as JSON with PATCH to the mower's clone group address. An error
        /// status is logged and returns false rather than throwing, while transport failures and
        /// cancellation are logged and rethrown.
        /// </summary>
        public static async Task<bool> UpdateCloneGroup(
            uint serialNumber,
            CloneGroupMetadata cloneGroupMetadata,
            UserProfile user,
            CancellationToken token)
        {
            try
            {
                var httpResponseMessage = await _client.PatchJsonWithCredentialsAsync(
                    $"{_baseUrl}/clones/groups/{serialNumber}",
                    cloneGroupMetadata,
                    user,
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                return httpResponseMessage.IsSuccessStatusCode;
            }
            catch(Exception e)
            {
                _logger.Error(e);
                throw;
            }            
        }

        /// <summary>
        /// Deletes one clone group by id. As with UpdateCloneGroup, an error status returns false
        /// after logging.
        /// </summary>
        public static async Task<bool> DeleteCloneGroup(
            int serialNumber,
            string id,
            UserProfile user,
            CancellationToken token)
        {
            try
            {
                var httpResponseMessage = await _client.DeleteWithUserCredentialsAsync(
                    $"{_baseUrl}/clones/groups/{serialNumber}/{id}", 
                    user, 
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                return httpResponseMessage.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// POSTs a whole CloneGroup as JSON to the same address that UpdateCloneGroup patches. The
        /// two calls differ only in verb and payload type.
        /// </summary>
        public static async Task<bool> SaveCalculatedCloneGroup(
            uint serialNumber, 
            CloneGroup cloneGroup,
            UserProfile user,
            CancellationToken token)
        {
            try
            {
                var httpResponseMessage = await _client.PostJsonWithCredentialsAsync(
                    $"{_baseUrl}/clones/groups/{serialNumber}",
                    cloneGroup,
                    user,
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                return httpResponseMessage.IsSuccessStatusCode;
            }               
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        public static async Task<List<CloneGroup>> GetCloneGroups(
            uint serialNumber,
            UserProfile user,
            CancellationToken token)
        {
            try
            {
                var httpResponseMessage = await _client.GetWithUserCredentialsAsync(
                    $"{_baseUrl}/clones/groups/{serialNumber}",
                    user,
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                

                // There are three outcomes: success gives the parsed list, 404 gives null, and any
                // other status throws after LogErrorIfExistsAsync has already logged the body.
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<List<CloneGroup>>(await httpResponseMessage.Content.ReadAsStringAsync(token))!;
                }
                if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
                {
                    // no Calculated Clone Groups exist for the mower
                    return null;
                }

                // This exception passes through the catch below, so it is logged a second time
                // before it reaches the caller.
                throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);

            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }

        }


        /// <summary>
        /// Uploads the stream as a multipart part named by FileHttpContentName. The checksum,
        /// optional ralretraVersion and format go in the query string built by FormatUrl.
        /// </summary>
        public static async Task PostMowerCloneAsync(
            uint serialNumber, 
            string fileName, 
            string checksum,
			Stream mowerCloneStream,
            UserProfile user,
            CancellationToken token,
            string? ralretraVersion = null,
            MowerCloneFormat formattedAs = MowerCloneFormat.Cbor)
        {

            try
            {
                // Disposing the multipart content when the method exits also disposes the
                // StreamContent part and the mowerCloneStream it wraps, so callers should not
                // reuse the stream afterwards.
                using var content = new MultipartFormDataContent();
                content.Add(new StreamContent(mowerCloneStream), FileHttpContentName, fileName);

                // For example, serial 7, file "a.bin", checksum "abc" and ralretraVersion "2" give
                // ".../clones/7/a.bin?checksum=abc&ralretraVersion=2&format=Cbor".
                var url = FormatUrl($"{_baseUrl}/clones/{serialNumber}/{fileName}", checksum, ralretraVersion, formattedAs);

                var httpResponseMessage = await _client.PostWithCredentialsAsync(url, content, user, token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                // On success the response body is only written to the Info log, and the method
                // returns nothing.
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    var message = await httpResponseMessage.Content.ReadAsStringAsync();
                    _logger.Info("PostMowerCloneAsync: " + message);
                    return;
                }
                
                throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }           
        }
		

        /// <summary>
        /// Uploads a file under the fixed part name "mowerApiCloneFile" and file name "MowerApi".
        /// Unlike PostMowerCloneAsync, the query is built inline with no format parameter. Both
        /// checksum and ralretraVersion are always present, and a null value gives an empty one
        /// such as "checksum=".
        /// </summary>
        public static async Task PostMowerApiCloneAsync(
			uint serialNumber,
			string checksum,
			string ralretraVersion,
			Stream mowerCloneStream,
            UserProfile user,
            CancellationToken token)
        {
			try
			{
				using var content = new MultipartFormDataContent();
				var streamContent = new StreamContent(mowerCloneStream);

                content.Add(streamContent, "mowerApiCloneFile", "MowerApi");

				var url = $"{_baseUrl}/mowerapi/{serialNumber}?checksum={checksum}&ralretraVersion={ralretraVersion}";

				var httpResponseMessage = await _client.PostWithCredentialsAsync(url, content, user, token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                if (httpResponseMessage.IsSuccessStatusCode)
				{
					var message = await httpResponseMessage.Content.ReadAsStringAsync(token);
					_logger.Info("PostMowerCloneAsync: " + message);
					return;
				}

				throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);
			}
			catch (Exception e)
			{
				_logger.Error(e);
				throw;
			}
		}


		/// <summary>
		/// Lists the clone metadata for a mower. A 404 means no clones and yields an empty list,
		/// not null as GetCloneGroups returns.
		/// </summary>
		public static async Task<IEnumerable<MowerClone>> GetMowerCloneMetadataForSerialNumber(
            uint serialNumber,
            UserProfile user,
            CancellationToken token)
        {
            try
            {
                var httpResponseMessage = await _client.GetWithUserCredentialsAsync(
                    $"{_baseUrl}/clones/{serialNumber}",
                    user,
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<IEnumerable<MowerClone>>(await httpResponseMessage.Content.ReadAsStringAsync())!;
                }

                if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
                {
                    return new List<MowerClone>();
                }

                throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Looks up a single clone by file name. A 404 yields null, and any other failure throws.
        /// </summary>
        public static async Task<MowerClone?> GetMetaDataForSerialNumberByFileName(
            uint serialNumber, 
            string fileName, 
            UserProfile user,
            CancellationToken token)
        {
            try
            {
                var httpResponseMessage = await _client.GetWithUserCredentialsAsync(
                    $"{_baseUrl}/clones/{serialNumber}/{fileName}",
                    user,
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<MowerClone>(await httpResponseMessage.Content.ReadAsStringAsync())!;
                }

                if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }

                throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Uses BlobPath when it is set and otherwise the BlobId text as the final path segment of
        /// the raw download.
        /// </summary>
        [Obsolete("Deprecated, use GetFormattedMowerCloneFile instead")]
        public static Task<byte[]> GetMowerCloneFile(MowerClone mowerClone, UserProfile user, CancellationToken token)
            => GetMowerCloneFile(mowerClone.BlobPath ?? mowerClone.BlobId.ToString(), user, token);

        [Obsolete("Deprecated, use GetFormattedMowerCloneFile instead")]
        public static async Task<byte[]> GetMowerCloneFile(string blobIdOrPath, UserProfile user, CancellationToken token)
        {
            try
            {
                var httpResponseMessage = await _client.GetWithUserCredentialsAsync(
                    _baseUrl + "/clones/file/" + blobIdOrPath,
                    user,
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return await httpResponseMessage.Content.ReadAsByteArrayAsync();
                }

                throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Uses the same BlobPath-or-BlobId rule as GetMowerCloneFile, then passes cloneFormat,
        /// ralretraVersion and throwException through unchanged.
        /// </summary>
        public static Task<Stream> GetFormattedMowerCloneFile(
            MowerClone mowerClone, 
            MowerCloneFormat cloneFormat, 
            string? ralretraVersion, 
            UserProfile user, 
            CancellationToken token = default,
            bool throwException = false)
            => GetFormattedMowerCloneFile(
                mowerClone.BlobPath ?? mowerClone.BlobId.ToString(),
                cloneFormat, 
                ralretraVersion, 
                user, 
                token,
                throwException);

        /// <summary>
        /// ralretraVersion is added only when non-empty; a null or empty value leaves the query out
        /// entirely.
        /// </summary>
        public static async Task<Stream> GetFormattedMowerCloneFile(
            string blobIdOrPath,
            MowerCloneFormat cloneFormat,
            string? ralretraVersion,
            UserProfile user,
            CancellationToken token = default,
            bool throwException = false)
        {
            // The enum value is written by name, so MowerCloneFormat.Cbor gives
            // ".../clones/file-formatted/Cbor/{blobIdOrPath}".
            var url = $"{_baseUrl}/clones/file-formatted/{cloneFormat}/{blobIdOrPath}";
            if (!string.IsNullOrEmpty(ralretraVersion))
                url += "?ralretraVersion=" + ralretraVersion;

            return await GetFormattedMowerCloneFile(url, user, token, throwException);
        }

        /// <summary>
        /// Builds the URL under clones/groups/file-formatted using the same ralretraVersion rule.
        /// The download and error handling are shared with GetFormattedMowerCloneFile through the
        /// private helper.
        /// </summary>
        public static async Task<Stream> GetFormattedMowerCloneGroupCloneFile(
            string blobIdOrPath,
            MowerCloneFormat cloneFormat,
            string? ralretraVersion,
            UserProfile user,
            CancellationToken token = default,
            bool throwException = false)
        {
            var url = $"{_baseUrl}/clones/groups/file-formatted/{cloneFormat}/{blobIdOrPath}";
            if (!string.IsNullOrEmpty(ralretraVersion))
                url += "?ralretraVersion=" + ralretraVersion;

            return await GetFormattedMowerCloneFile(url, user, token, throwException);
        }

        /// <summary>
        /// The format parameter is always added, so the result always has a '?', e.g.
        /// ".../clones/7/a.bin?checksum=abc&amp;format=Cbor" when ralretraVersion is null.
        /// </summary>
        private static string FormatUrl(string url, string? checksum, string? ralretraVersion, MowerCloneFormat format)
        {
            // Checksum and ralretraVersion are skipped only when null; an empty string still adds
            // "checksum=" or "ralretraVersion=", unlike the IsNullOrEmpty test in
            // GetFormattedMowerCloneFile.
            var queryParameters = new List<string>();
			if (checksum != null)
                queryParameters.Add("checksum=" + checksum);

			if (ralretraVersion != null)
				queryParameters.Add("ralretraVersion=" + ralretraVersion);

			queryParameters.Add($"format={format}");

            return url + "?" + string.Join("&", queryParameters);
		}

        /// <summary>
        /// Shared download path for both formatted-file methods. It returns the response body as a
        /// stream, and the HttpResponseMessage is left undisposed here, so the stream stays
        /// readable for the caller.
        /// </summary>
        private static async Task<Stream> GetFormattedMowerCloneFile(string url, UserProfile user, CancellationToken token, bool throwException)
        {
            try
            {
                var httpResponseMessage = await _client.GetWithUserCredentialsAsync(
                    url,
                    user,
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return await httpResponseMessage.Content.ReadAsStreamAsync();
                }

				throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);
			}
			catch (Exception e)
            {
				// With throwException false, every failure, including cancellation and a
				// non-success status, is logged and null is returned, so callers must check for
				// null. With true, the exception propagates and this catch logs nothing.
				if (throwException)
					throw;
				_logger.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Unlike the clone group calls, a failed delete throws instead of returning false, so the
        /// result is true whenever the method returns.
        /// </summary>
        public static async Task<bool> DeleteMowerCloneForSerialNumber(
            uint serialNumber,
            Guid id,
            UserProfile user,
            CancellationToken token)
        {
            try
            {
                var httpResponseMessage = await _client.DeleteWithUserCredentialsAsync(
                    $"{_baseUrl}/clones/{serialNumber}/{id}", 
                    user,
                    token);

                await LogErrorIfExistsAsync(httpResponseMessage);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return true;
                }
                
                throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// POSTs the image parameters as JSON and returns the image bytes. This call does not use
        /// LogErrorIfExistsAsync, so a failed status is logged only through the exception caught
        /// below.
        /// </summary>
        public static async Task<byte[]> GetSiteMapImageAsync(
            uint serialNumber, 
            SiteMapImageParameters imageParameters, 
            UserProfile user,
            CancellationToken cancellationToken )
        {
            try
            {
                var url = $"{_baseUrl}/map-image/{serialNumber}";

                var httpResponseMessage = await _client.PostJsonWithCredentialsAsync(url, imageParameters, user, cancellationToken);

                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return await httpResponseMessage.Content.ReadAsByteArrayAsync();
                }

                throw await MowerCloneHttpException.CreateFromHttpResponse(httpResponseMessage);               
            }
            catch (Exception e)
            {
                _logger.Error(e);
                throw;
            }
        }

        /// <summary>
        /// CallerMemberName fills callingMethod with the invoking method's name, giving messages
        /// such as "GetCloneGroups failed, status code=NotFound, message=...". A 404 that a caller
        /// treats as an ordinary empty result is still logged here as an error.
        /// </summary>
        private static async Task LogErrorIfExistsAsync(
            HttpResponseMessage httpResponseMessage,
            [CallerMemberName] string callingMethod = "")
        {
            if (!httpResponseMessage.IsSuccessStatusCode)
            {
                var message = await httpResponseMessage.Content.ReadAsStringAsync();
                _logger.Error($"{callingMethod} failed, status code={httpResponseMessage.StatusCode}, message={message}");
            }
        }
    }
}
