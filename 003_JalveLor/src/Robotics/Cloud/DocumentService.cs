using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
    /// <summary>
    /// Queries the document service by model name or product numbers; every call requires read
    /// access to the RequiredRole.
    /// </summary>
    public static class DocumentService
    {
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();
        private static readonly HttpClient _client = HttpClientSingleton.GetInstance();
        private static string _url = "https://docs-api.example/docs/";

        public const string RequiredRole = "autocheck";

        /// <summary>
        /// Unmapped values, including Unknown, throw instead of producing a code.
        /// </summary>
        public static string PublicationTypeToString(PublicationType publicationType)
        {
            return publicationType switch
            {
                PublicationType.OperatorsManual => "OM",
                PublicationType.SpareParts => "IPL",
                PublicationType.QuickGuide => "QG",
                PublicationType.TechnicalManual => "TH",
                PublicationType.ServiceBulletin => "SB",
                PublicationType.ServiceManagerBulletin => "SMB",
                PublicationType.ServicePlan => "SP",
                PublicationType.WorkManual => "WM",
                PublicationType.AssemblyInstruction => "AI",
                _ => throw new IndexOutOfRangeException(),
            };
        }

        /// <summary>
        /// Matching is case-sensitive; any other string, including lower-case codes, maps to
        /// Unknown with a warning.
        /// </summary>
        public static PublicationType StringToPublicationType(string publicationType)
        {
            switch (publicationType)
            {
                case "OM":
                    return PublicationType.OperatorsManual;
                case "IPL":
                    return PublicationType.SpareParts;
                case "QG":
                    return PublicationType.QuickGuide;
                case "TH":
                    return PublicationType.TechnicalManual;
                case "SB":
                    return PublicationType.ServiceBulletin;
                case "SMB":
                    return PublicationType.ServiceManagerBulletin;
                case "SP":
                    return PublicationType.ServicePlan;
                case "WM":
                    return PublicationType.WorkManual;
                case "AI":
                    return PublicationType.AssemblyInstruction;
                default:
                    _log.Warn($"Unknown document type: {publicationType}");
                    return PublicationType.Unknown;
            }
        }

        /// <summary>
        /// On failure the current URL is kept, which is the default only if no earlier call
        /// succeeded.
        /// </summary>
        public static bool SetUrl(string url)
        {
            if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                _url = uri.ToString();
                _url = _url.EndsWith("/") ? _url : _url + "/";
                return true;
            }
            _log.Warn($"Failed setting DocumentService URL to {url}, reverting to default");
            return false;
        }

        /// <summary>
        /// Downloads a file from given URL and save it on the disk.
        /// </summary>
        /// <param name="user">The user credentials used to make the request</param>
        /// <param name="fileUrl">The URL where the file is located</param>
        /// <param name="destFile">The file path where the file should be saved</param>
        /// <param name="onProgress">Callback containing a progress report in percent</param>
        /// <returns>TRUE if the file was successfully downloaded, FALSE otherwise</returns>
        public static async Task<bool> DownloadDocument(UserProfile user, string fileUrl, string destFile,  Action<string, int, bool> onProgress, CancellationToken cancellationToken)
        {
            return await DownloadFileService.Download(user, fileUrl, RequiredRole, destFile, onProgress, cancellationToken);
        }

        /// <summary>
        /// Gets a list of service documents filtered by product name.
        /// </summary>
        /// <param name="user">The user credentials used for the request</param>
        /// <param name="modelName">The name of the product to filter by</param>
        /// <param name="cancellationToken">The token for cancelling the request</param>
        /// <param name="languages">An optional list of languages to filter by</param>
        /// <param name="publicationTypes">An optional list of publication types to filter by</param>
        /// <returns>A list of filtered service document models</returns>
        /// <exception cref="ArgumentException">If supplied product name (modelName) is null or empty</exception>
        /// <exception cref="HttpRequestException">If a connection, credentials or backend issue occurs</exception>
        public static async Task<IEnumerable<DocumentModel>> GetDocumentsByModelNameAsync(UserProfile user, string modelName, CancellationToken cancellationToken, IList<string>? languages = null, IList<string>? publicationTypes = null)
        {
            // The access check runs before argument validation, so an unauthorized caller gets
            // that failure even with an empty model name.
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);

            if (string.IsNullOrWhiteSpace(modelName))
            {
                _log?.Error("Passed argument modelName was empty!");
                throw new ArgumentException();
            }

            // The model name is appended without URL encoding, so it must already be a valid path
            // segment.
            return await MakeRequest(_url + modelName + GetLanguageAndPubTypeQuery(languages, publicationTypes), user, cancellationToken);
        }

        /// <summary>
        /// Gets a list of service documents filtered by productNumbers.
        /// </summary>
        /// <param name="user">The user credentials used for the request</param>
        /// <param name="productNumbers">List of product numbers to filter by</param>
        /// <param name="languages">An optional list of languages to filter by</param>
        /// <param name="publicationTypes">An optional list of publication types to filter by</param>
        /// <returns>A list of filtered service document models</returns>
        /// <exception cref="ArgumentException">If supplied product numbers (PNC's) is null or empty</exception>
        /// <exception cref="HttpRequestException">If a connection, credentials or backend issue occurs</exception>
        public static async Task<IEnumerable<DocumentModel>> GetDocumentsByPNCAsync(UserProfile user, List<string> productNumbers, CancellationToken cancellationToken, List<string>? languages = null, List<string>? publicationTypes = null)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);

            // An empty or null list returns an empty result without a request, unlike the
            // model-name overload which throws.
            if (productNumbers == null || productNumbers.Count == 0)
            {
                _log?.Warn("Passed argument productNumbers was empty!");
                return new List<DocumentModel>();
            }

            return await FetchPncDocumentsRequest(_url + "pncs" + GetLanguageAndPubTypeQuery(languages, publicationTypes), productNumbers, user, cancellationToken);
        }

        /// <summary>
        /// Builds "?languages=EN,DE&amp;publicationTypes=OM,SB"; values are upper-cased and
        /// comma-joined without encoding, and an empty string is returned when both lists are
        /// empty.
        /// </summary>
        private static string GetLanguageAndPubTypeQuery(IList<string>? languages = null, IList<string>? publicationTypes = null)
        {
            var query = string.Empty;
            if (languages != null && languages.Count > 0)
            {
                query = "?languages=" + string.Join(',', languages).ToUpper();
            }

            if (publicationTypes != null && publicationTypes.Count > 0)
            {
                if (query != string.Empty)
                {
                    query += "&publicationTypes=" + string.Join(',', publicationTypes).ToUpper();
                }
                else
                {
                    query += "?publicationTypes=" + string.Join(',', publicationTypes).ToUpper();
                }
            }

            return query;
        }

        private static async Task<IEnumerable<DocumentModel>> FetchPncDocumentsRequest(string uri, List<string> pncs, UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                var body = new PNCRequestBody { ProductNumbers = pncs };
                var response = await _client.PostJsonWithCredentialsAsync(uri, body, user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    // DeserializeObject can return null for a "null" body despite the non-nullable
                    // return type.
                    return JsonConvert.DeserializeObject<IEnumerable<DocumentModel>>(await response.Content.ReadAsStringAsync());
                }

                // The inner catch also captures the HttpRequestException thrown just above, so the
                // body message ends up as the inner exception and the reason phrase becomes the
                // outer message.
                try
                {
                    var responseObject = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync());
                    var message = (responseObject["statusMessage"] ?? responseObject["message"])?.ToString() ?? "(unknown message)";

                    throw new HttpRequestException(message);
                }
                catch (Exception ex)
                {
                    throw new HttpRequestException(response.ReasonPhrase, ex);
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                // Every failure, including cancellation, is logged and rethrown as
                // HttpRequestException, so callers cannot catch OperationCanceledException here.
                throw new HttpRequestException(e.Message, e);
            }
        }

        /// <summary>
        /// Same error mapping as FetchPncDocumentsRequest, but uses a GET with no body.
        /// </summary>
        private static async Task<IEnumerable<DocumentModel>> MakeRequest(string uri, UserProfile user, CancellationToken cancellationToken)
        {
            try
            {
                var response = await _client.GetWithUserCredentialsAsync(uri, user, cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<IEnumerable<DocumentModel>>(await response.Content.ReadAsStringAsync());
                }

                try
                {
                    var responseObject = Newtonsoft.Json.Linq.JObject.Parse(await response.Content.ReadAsStringAsync());
                    var message = (responseObject["statusMessage"] ?? responseObject["message"])?.ToString() ?? "(unknown message)";

                    throw new HttpRequestException(message);
                }
                catch (Exception ex)
                {
                    throw new HttpRequestException(response.ReasonPhrase, ex);
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                throw new HttpRequestException(e.Message, e);
            }
        }
    }
}
