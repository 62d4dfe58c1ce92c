/*
 * Wraps the error-code web service in async calls that fetch, post and publish error-code
 * documents and their change lists. Each call first checks the user's role, then appends a path to
 * the configured base address and sends the request through a shared HTTP client with the user's
 * credentials. A success with a non-blank body is deserialized into a model, and a success with a
 * blank body throws. Any other status throws, with the response body or the reason phrase as the
 * message. Errors raised inside a request are logged before they are passed on, except in the
 * change-list post.
 */
using NLog;
using Newtonsoft.Json;
using System.Text;
using JalveLor.Exceptions;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud.ErrorCodes;

public class ErrorCodeService
{
    /// <summary>
    /// Role name passed to every access check below; all calls need Read except the bundle publish,
    /// which needs Write.
    /// </summary>
    public const string RequiredRole = "productcatalog";
    private readonly Logger _log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Obtained from a shared singleton rather than created for each service.
    /// </summary>
    private readonly HttpClient _client = HttpClientSingleton.GetInstance();

    public static readonly string StagingUrl = "https://errorcodes-staging.example";
    public static readonly string LiveUrl = "https://api.example/errorcodes/";

    /// <summary>
    /// Base address for all requests; it stays at the live address unless the constructor accepts
    /// the given URL, and once replaced it always ends with a slash.
    /// </summary>
    private readonly string serviceUrl = LiveUrl;

    public ErrorCodeService(string url)
    {
        // Only an absolute URL is accepted; blank or relative input leaves the live default in
        // place.
        if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
        {
            serviceUrl = uri.ToString();
            // Every method appends its path directly, so without the slash a base ending in "/api"
            // would give "/apierrorcode" instead of "/api/errorcode".
            serviceUrl = serviceUrl.EndsWith("/") ? serviceUrl : serviceUrl + "/";
            return;
        }

        // Bad input is only logged, not thrown, so the object is still built and talks to the live
        // service.
        _log.Error(new ArgumentException($"Could not make a URL of input: {url}", nameof(url)));
    }

    /// <summary>
    /// Fetches the error-code document based on the given published document; a 404 returns null,
    /// while other failures throw.
    /// </summary>
    public async Task<ErrorCodeModel?> GetErrorCodesAsync(string basedOnDocumentId, UserProfile user, CancellationToken cancellationToken)
    {
        // The access check sits outside the try, so a denied user gets the exception without it
        // being logged here.
        UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            
        try
        {
            var url = $"{serviceUrl}errorcodes/{basedOnDocumentId}";
            HttpResponseMessage response = await _client.GetWithUserCredentialsAsync(url, user, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                string strContent = await response.Content.ReadAsStringAsync();

                // A success with a blank body throws rather than returning null, because null is
                // reserved for 404.
                if (string.IsNullOrWhiteSpace(strContent))
                {
                    throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                }

                var errorCodes = JsonConvert.DeserializeObject<ErrorCodeModel>(strContent);

                return errorCodes;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            // For other failure statuses the response body becomes the exception message; if the
            // body is empty, the HTTP reason phrase is used instead.
            var responseStr = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(responseStr))
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }

            throw new HttpRequestException(responseStr);
        }
        catch (Exception exception)
        {
            // The bare "throw;" keeps the original stack trace after logging.
            _log.Error(exception);
            throw;
        }
    }

    /// <summary>
    /// Fetches the changes recorded against a published document, with the same null-on-404 and
    /// throw-otherwise handling as the fetch above.
    /// </summary>
    public async Task<ErrorCodeChangeModel?> GetDifferencesFromPublishedDocument(string publishedDocumentId, UserProfile user, CancellationToken cancellationToken)
    {
        UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            
        try
        {
            var url = $"{serviceUrl}errorcodediffs/{publishedDocumentId}";
            HttpResponseMessage response = await _client.GetWithUserCredentialsAsync(url, user, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                string strContent = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(strContent))
                {
                    throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                }

                var errorCodes = JsonConvert.DeserializeObject<ErrorCodeChangeModel>(strContent);

                return errorCodes;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            var responseStr = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(responseStr))
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }

            throw new HttpRequestException(responseStr);
        }
        catch (Exception exception)
        {
            _log.Error(exception);
            throw;
        }
    }

    /// <summary>
    /// Fetches the currently published document as the base type, or null on 404.
    /// </summary>
    public async Task<ErrorCodeBase?> GetLatestPublishedDocument(UserProfile user, CancellationToken cancellationToken)
    {
        UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);

        try
        {
            var url = $"{serviceUrl}errorcode/published";
            HttpResponseMessage response = await _client.GetWithUserCredentialsAsync(url, user, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                string strContent = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(strContent))
                {
                    throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                }

                var errorCodes = JsonConvert.DeserializeObject<ErrorCodeBase>(strContent);

                return errorCodes;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }

            var responseStr = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(responseStr))
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }

            throw new HttpRequestException(responseStr);
        }
        catch (Exception exception)
        {
            _log.Error(exception);
            throw;
        }
    }

    /// <summary>
    /// Posts a document and returns the stored version from the reply; unlike the fetches, a 404
    /// here gets no special case and throws like any other failure.
    /// </summary>
    public async Task<ErrorCodeModel?> PostErrorCodeDocument(ErrorCodeModel errorCodeModel, UserProfile user, CancellationToken cancellationToken)
    {
        UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);

        try
        {
            var url = $"{serviceUrl}errorcode";
            // The post helper is handed the model object itself, whereas the bundle call below
            // builds its own content.
            HttpResponseMessage response = await _client.PostJsonWithCredentialsAsync(url, errorCodeModel, user, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                string strContent = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(strContent))
                {
                    throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                }

                return JsonConvert.DeserializeObject<ErrorCodeModel>(strContent);
            }
            else
            {
                var responseStr = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(responseStr))
                {
                    throw new HttpRequestException(response.ReasonPhrase);
                }

                throw new HttpRequestException(responseStr);
            }

        }
        catch (Exception exception)
        {
            _log.Error(exception);
            throw;
        }
    }

    /// <summary>
    /// Posts a change list and reports the outcome as a bool: any failure inside the try, including
    /// a non-success status, is logged and turned into false.
    /// </summary>
    public async Task<bool> PostErrorCodeDifferences(ErrorCodeChangeModel errorCodeChangeModel, UserProfile user, CancellationToken cancellationToken)
    {
        // Because this check is outside the try, an access failure still throws instead of
        // returning false.
        UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
        
        try
        {
            var url = $"{serviceUrl}errorcodediff";
            var response = await _client.PostJsonWithCredentialsAsync(url, errorCodeChangeModel, user, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                return true;
            }

            // The exception built here only carries the message to the log in the catch below; the
            // caller sees false.
            string responseStr = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrEmpty(responseStr))
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }

            throw new HttpRequestException(responseStr);

        }
        catch (Exception exception)
        {
            _log.Error(exception);
            return false;
        }
    }

    /// <summary>
    /// Publishes the given document and returns the published result as the base type; any
    /// non-success status throws.
    /// </summary>
    public async Task<ErrorCodeBase?> PublishErrorCodeDocument(ErrorCodeModel errorCodeModelToBePublished, UserProfile user, CancellationToken cancellationToken)
    {
        UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
        
        try
        {
            var url = $"{serviceUrl}errorcode/publish";
            var response = await _client.PostJsonWithCredentialsAsync(url, errorCodeModelToBePublished, user, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                string strContent = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(strContent))
                {
                    throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                }

                var publishedErrorCodeModel = JsonConvert.DeserializeObject<ErrorCodeBase>(strContent);
                    
                return publishedErrorCodeModel;
            }
            else
            {
                var responseStr = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(responseStr))
                {
                    throw new HttpRequestException(response.ReasonPhrase);
                }

                throw new HttpRequestException(responseStr);
            }

        }
        catch (Exception exception)
        {
            _log.Error(exception);
            throw;
        }
    }

    /// <summary>
    /// Publishes the bundle described by the release notes and returns the bundle model from the
    /// reply.
    /// </summary>
    public async Task<ErrorCodeBundleModel?> InvokePublishBundle(BundleInfoReleaseNotes bundleInfoReleaseNotes, UserProfile user, CancellationToken cancellationToken)
    {
        UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);
            
        try
        {
            // Use PUT operation instead of POST.
            // PUT = make sure bundle is brought up to date.

            var url = $"{serviceUrl}errorcode/publishbundle";

            // The body is serialized here with Newtonsoft and sent as UTF-8 JSON, because the PUT
            // helper takes ready-made content rather than a model.
            StringContent content = new StringContent(JsonConvert.SerializeObject(bundleInfoReleaseNotes), Encoding.UTF8, "application/json");

            var response = await _client.PutWithUserCredentialsAsync(url, content, user, cancellationToken);

            if (response.IsSuccessStatusCode)
            {
                string strContent = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(strContent))
                {
                    throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                }

                var publishedErrorCodeModel = JsonConvert.DeserializeObject<ErrorCodeBundleModel>(strContent);
                    
                return publishedErrorCodeModel;
            }
            else
            {
                var responseStr = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrEmpty(responseStr))
                {
                    throw new HttpRequestException(response.ReasonPhrase);
                }

                throw new HttpRequestException(responseStr);
            }

        }
        catch (Exception exception)
        {
            _log.Error(exception);
            throw;
        }
    }
}
