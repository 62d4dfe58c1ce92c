/*
 * Reads, fetches and publishes the product catalog and adjusts a DeviceModel for its production
 * date. Every network call goes to one base URL fixed at construction, first checks the user's
 * productcatalog role, then sends the request through the shared HTTP client with the user's
 * credentials. Successful GET bodies are parsed as a JSON object before being mapped to a catalog
 * model, and any failure inside the request block is logged and rethrown.
 * ApplyConfigurationOverrides works on a model already obtained, rewriting its properties in
 * place.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.MowerInterface.Extensions;
using System.Diagnostics.CodeAnalysis;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud
{
    public class ProductCatalogService
    {
        /// <summary>
        /// Role name checked by each network method; reads need Read access, publishing needs
        /// Write.
        /// </summary>
        public const string RequiredRole = "productcatalog";

        private readonly Logger _log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared instance from HttpClientSingleton, so this class neither creates nor disposes its
        /// own client.
        /// </summary>
        private readonly HttpClient _client = HttpClientSingleton.GetInstance();
        /// <summary>
        /// Kept when the constructor input is blank or not an absolute URI.
        /// </summary>
        private readonly string _url = V2Url;

        public static readonly string QaUrl = "https://catalog-api.example/productcatalog/qa/";
        public static readonly string V1Url = "https://catalog-api.example/productcatalog/";
        public static readonly string V2Url = "https://catalog-api.example/productcatalog/v2/";

        public ProductCatalogService(string url)
            ///<param name="url">Must be a valid url pointing to the product catalog.</param>
        {
            // A bad URL is only logged, not thrown, so construction succeeds and later calls go to
            // V2Url.
            if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url, UriKind.Absolute, out var accessibleUri))
            {
                _url = accessibleUri.ToString();
                // Forces a trailing slash so every request uses the same form of the base URL; an
                // input ending in '/productcatalog' becomes '/productcatalog/'.
                _url = _url.EndsWith(@"/") ? _url : _url + @"/";
            }
            else
            {
                _log?.Error(new ArgumentException($"Could not make a URL of input: {url}", nameof(url)));
            }
        }

        /// <summary>
        ///     Will try to load the product catalog from a file.
        /// </summary>
        /// <param name="fileName">File name (or file name with path) to load.</param>
        /// <returns>The loaded product catalog.</returns>
        /// <exception cref="FileNotFoundException">Will throw if the file is not found.</exception>
        public ProductCatalogModel LoadFromFile(string fileName)
        {
            // No role check and no exception handling here: a missing file or invalid JSON reaches
            // the caller directly.
            var json = File.ReadAllText(path: fileName);
            return JsonConvert.DeserializeObject<ProductCatalogModel>(value: json);
        }

        /// <summary>
        ///     Performs a GET request to the product catalog API to get
        ///     the product catalog data.
        /// </summary>
        /// <param name="user">User to authenticate </param>
        /// <param name="cancellationToken">Time handling</param>
        /// <returns>The content from the catalog.</returns>
        /// <exception cref="HttpRequestException">If the request failed.</exception>
        public async Task<ProductCatalogModel> GetProductCatalogAsync(UserProfile user, CancellationToken cancellationToken)
        {
            // Runs outside the try, so a denied or missing user is thrown to the caller without
            // being logged.
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            try
            {
                var response = await _client.GetWithUserCredentialsAsync(url: _url, user, cancellationToken: cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    // A success status with a blank body is treated as an error; the outer catch
                    // logs it and rethrows.
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        throw new JalveLorHttpContentEmptyException("Content was empty");
                    }

                    // Parsing with JObject first requires the body to be a single JSON object; an
                    // array or malformed text throws here and is logged.
                    return JsonConvert.DeserializeObject<ProductCatalogModel>(value: JObject.Parse(content).ToString());
                }
                // Any non-success status ends in an HttpRequestException, which the outer catch
                // logs and rethrows.
                try
                {
                    throw new HttpRequestException(JObject.Parse(await response.Content.ReadAsStringAsync())["statusMessage"]?.ToString() ?? "unknown");
                }
                catch (Exception)
                {
                    throw new HttpRequestException(message: response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                // Bare throw keeps the original exception type and stack trace for the caller.
                throw;
            }
        }

        /// <summary>
        /// Same request, checks and error flow as GetProductCatalogAsync, but the body is mapped to
        /// ProductCatalogModelDev.
        /// </summary>
        public async Task<ProductCatalogModelDev> GetProductCatalogDevAsync(UserProfile user, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Read);
            try
            {
                var response = await _client.GetWithUserCredentialsAsync(url: _url, user, cancellationToken: cancellationToken);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();

                    if (string.IsNullOrWhiteSpace(content))
                    {
                        throw new JalveLorHttpContentEmptyException("Content was empty");
                    }

                    return JsonConvert.DeserializeObject<ProductCatalogModelDev>(value: JObject.Parse(content).ToString());
                }

                try
                {
                    throw new HttpRequestException(JObject.Parse(await response.Content.ReadAsStringAsync())["statusMessage"]?.ToString() ?? "unknown");
                }
                catch (Exception)
                {
                    throw new HttpRequestException(message: response.ReasonPhrase);
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                throw;
            }
        }


        /// <summary>
        /// Requires Write access, serializes the whole catalog as UTF-8 JSON and POSTs it to the
        /// base URL; returning normally means a success status, anything else throws after logging.
        /// </summary>
        public async Task PublishProductCatalogDevAsync(ProductCatalogModelDev catalog, UserProfile user, CancellationToken cancellationToken)
        {
            UserProfile.AssertAccessAndThrow(user, RequiredRole, RoleAccessLevel.Write);
            try
            {
                var body = new StringContent(content: JsonConvert.SerializeObject(value: catalog), encoding: System.Text.Encoding.UTF8, mediaType: "application/json");
                var response = await _client.PostWithCredentialsAsync(url: _url, body, user, cancellationToken: cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    try
                    {
                        throw new HttpRequestException(JObject.Parse(await response.Content.ReadAsStringAsync())["statusMessage"]?.ToString() ?? "unknown");
                    }
                    catch (Exception)
                    {
                        throw new HttpRequestException(message: response.ReasonPhrase);
                    }
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                throw;
            }
        }
        /// <summary>
        /// Mutates deviceModel in place: for each override whose From..To range, both ends
        /// inclusive, contains the production date derived from serialNumber, the property named by
        /// co.Property is looked up case-insensitively and set to co.Value. A null model, a zero
        /// serial number or no override list leaves the model untouched.
        /// </summary>
        public void ApplyConfigurationOverrides(uint serialNumber, DeviceModel? deviceModel)
        {
            if (deviceModel == null)
            {
                return;
            }

            // Some older platforms do not have product number in State,only serial number. 
            // Therefore need to fetch product number from serial  number (production date)
            if (serialNumber == 0 || deviceModel.ConfigurationOverrides == null) { return; }

            var productionDate = serialNumber.ToProductionDate();

            foreach (var co in deviceModel.ConfigurationOverrides)
            {
                try
                {
                    // An override whose To falls before the production date is skipped, while one
                    // whose From equals it applies; when several match the same property, the
                    // later one in the list wins.
                    if (co.From > productionDate || co.To < productionDate)
                    {
                        continue;
                    }

                    PropertyInfo? propInfo = deviceModel.GetType().GetProperty(name: co.Property, bindingAttr: BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    // An unknown property name gives null and nothing is set, though the info line
                    // is still logged with an empty name.
                    propInfo?.SetValue(deviceModel, co.Value);
                    _log?.Info($"Applying configuration override for property {propInfo?.Name} to value {co.Value}.");
                }
                catch (Exception e)
                {
                    // Failures such as a value that cannot be assigned to the property's type are
                    // logged per override, and the loop goes on with the rest.
                    _log?.Error(e);
                }
            }
        }
    }
}
