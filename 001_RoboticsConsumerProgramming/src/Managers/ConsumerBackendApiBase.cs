/*
 * Base for backend API clients. It configures the shared HttpClient once with a client-secret
 * header and no-cache directives, and it offers two guarded GET helpers. DownloadFileAsync streams
 * a response body into the caller's stream, and GetAsync deserializes a JSON body. Both log the
 * problem and return false or default on a non-success status or on any exception, including
 * cancellation, instead of throwing.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace Robotics.ConsumerProgramming.Managers
{
    public abstract class ConsumerBackendApiBase
    {
        public const string DevUrl = "https://backend-api-dev.example";
        public const string LiveUrl = "https://backend-api.example";
        
        // Required to access Catalog and Firmware Bundle endpoints
        private const string _clientSecretHeaderName = "x-client-secret";
        // Do not put a newline at the end
        private const string _clientSecret = "YOUR_CLIENT_SECRET";

        protected readonly HttpClient Client;
        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

        protected ConsumerBackendApiBase(HttpClient client)
        {
            Client = client;
            // The Contains check stops a second service built on the same HttpClient from adding
            // the header twice.
            if (!Client.DefaultRequestHeaders.Contains(_clientSecretHeaderName))
            {
                Client.DefaultRequestHeaders.Add(_clientSecretHeaderName, _clientSecret);
            }
            
            // ??= keeps any cache-control header already on the client, so the first service
            // constructed decides these directives.
            Client.DefaultRequestHeaders.CacheControl ??= new CacheControlHeaderValue()
            {
                NoCache = true,
                NoStore = true,
                MustRevalidate = true
            };
        }

        protected async Task<bool> DownloadFileAsync(string url, Stream outputStream, CancellationToken cancellationToken)
        {
            try
            {
                var response = await Client.GetAsync(url, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    var contentStream = await response.Content.ReadAsStreamAsync(cancellationToken);
                    await contentStream.CopyToAsync(outputStream, cancellationToken);
                    return true;
                }
                else
                {
                    _logger.Error("Failed to download bundle from url: " + url + ", reason: " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                // All exceptions, including cancellation, end up here, so callers see false rather
                // than an OperationCanceledException.
                _logger.Error(ex, "Failed to download bundle from url: " + url);
            }

            return false;
        }
        
        protected async Task<T?> GetAsync<T>(string url, CancellationToken cancellationToken)
        {
            try
            {
                var response = await Client.GetAsync(url, cancellationToken);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync(cancellationToken);
                    // Default serializer options match property names case-sensitively, which is
                    // why ProductCatalog maps its camelCase keys with JsonPropertyName.
                    return JsonSerializer.Deserialize<T>(content);
                }
                else
                {
                    _logger.Error("Failed to get data from url: " + url + ", reason: " + response.ReasonPhrase);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to get data from url: " + url);
            }
            
            // The default value is null for reference and nullable types, and callers treat that
            // as a failed fetch.
            return default;
        }
    }
}
