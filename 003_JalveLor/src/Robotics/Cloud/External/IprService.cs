/*
 * Reads and updates robotic mower records in two HTTP APIs. One is a product-individual API
 * queried by serial number; the other is an IPR API holding product records with tags, where the
 * tag named rName carries a mower's human-readable name. Each call builds an HttpRequestMessage
 * with the matching API key header and sends it through one shared HttpClient. Every method
 * follows the same failure rule: any exception, including the JalveLorHttpException raised for a
 * non-success status, is rethrown when throwException is true and otherwise logged, with null
 * returned. TryUpdateRoboticsNameAsync reads the raw record first and writes it back whole.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud.External
{
    public class IprService
    {
        /// <summary>
        /// Page size assumed by the tag listing: a page that yields exactly this many matches means
        /// another page may follow.
        /// </summary>
        private const int MaxResultsCount = 100;
        private const int ProductApiVersion = 1;

        private const string ProductBaseUrl = "https://api.pf.dss.vendor.example/";
        private const string IprBaseUrl = "https://api.ipr.dss.vendor.example/";

        /// <summary>
        /// Shared by all calls and never disposed in this class, since it may be the process-wide
        /// singleton.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly string _productApiKey;
        private readonly string _iprApiKey;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        public IprService(string productApiKey, string iprApiKey, HttpClient client = null)
        {
            // A null client falls back to HttpClientSingleton, so a caller may supply its own
            // client instead.
            _httpClient = client ?? HttpClientSingleton.GetInstance();

            _iprApiKey = iprApiKey;
            _productApiKey = productApiKey;
        }

        /// <summary>
        /// Get IPR record containing human-readable name (mower name) from a serial number
        /// </summary>
        public async Task<BasicIprRecord> GetMowerRecordAsync(uint serialNumber, bool throwException = false)
        {
            try
            {
                // With throwException false the helper has already logged any failure and returned
                // null, which the null check below turns into a null result.
                var iprProductRecordsById = await InternalGetProductIndividualRecordAsync(serialNumber, throwException);
                if (iprProductRecordsById != null && iprProductRecordsById.Data.Any())
                {
                    // A single match is returned whatever its article number. With several
                    // matches, the first whose article number begins with "5" is chosen, or null
                    // if none does.
                    if (iprProductRecordsById.Data.Count == 1)
                    {
                        return iprProductRecordsById.Data.First().ConvertToIprRecord();
                    }
                    return iprProductRecordsById.Data.FirstOrDefault(d => d.ArticleNumber.StartsWith("5"))
                        ?.ConvertToIprRecord();
                }
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    throw;
                }
                _logger.Error(ex);
            }

            return null;
        }

        [Obsolete("This API-call is deprecated in IPR: /v2/products?filter[tags]")]
        public async Task<IEnumerable<BasicIprRecord>> GetAllWithMowersWithNamesAsync(bool throwException = false)
        {
            try
            {
                List<BasicIprRecord> output = new List<BasicIprRecord>();
                // Pages are numbered from 0.
                int page = 0;
                while (true) // iterate through IPR until all mowers with names are found
                {
                    var request = new HttpRequestMessage(HttpMethod.Get,
                        $"{IprBaseUrl}v2/products?filter[tags][rName]=*&page={page}");
                    request.Headers.Add("x-api-key", _iprApiKey);
                    var response = await _httpClient.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        {
                            // Only records carrying an rName tag are kept, and the page-size check
                            // below counts these kept records, not the raw page.
                            var results = stream.DeserializeJsonStream<IEnumerable<BasicIprRecord>>()
                                .Where(r => r.Tags.Any() && r.Tags.Any(t => t.Name == "rName"));
                            var filteredResults = results.ToArray();
                            output.AddRange(filteredResults);
                            // Example: pages yielding 100, 100 and 37 matches fetch pages 0, 1 and
                            // 2 and return 237 records.
                            if (filteredResults.Length != MaxResultsCount)
                            {
                                break; // found all mowers with names
                            }
                        }
                    }
                    else
                    {
                        // Thrown inside the try, so it reaches the catch below like any other
                        // error. Records gathered from earlier pages are then dropped and null is
                        // returned, unless throwException is true.
                        throw await JalveLorHttpException.CreateFromResponseAsync(response);
                    }

                    page++;
                }

                return output;
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    throw;
                }
                _logger.Error(ex);
            }

            return null;
        }

        [Obsolete("This API-call is deprecated in IPR: /v2/products?filter[tags]")]
        public async Task<IEnumerable<BasicIprRecord>> SearchForTagsAsync(string searchText,
            bool throwException = false)
        {
            try
            {
                // Null or empty text returns null before any request is sent, whatever
                // throwException says.
                if (string.IsNullOrEmpty(searchText))
                {
                    return null;
                }

                var request = new HttpRequestMessage(HttpMethod.Get,
                    IprBaseUrl + "v2/products?filter[tags]=" + searchText);
                request.Headers.Add("x-api-key", _iprApiKey);
                var response = await _httpClient.SendAsync(request);

                if (response.IsSuccessStatusCode)
                {
                    using (var sr = await response.Content.ReadAsStreamAsync())
                    {
                        // Keeps only records having at least one tag named rName.
                        return sr.DeserializeJsonStream<IEnumerable<BasicIprRecord>>()
                            .Where(r => r.Tags.Any(t => t.Name == "rName"));
                    }
                }

                throw await JalveLorHttpException.CreateFromResponseAsync(response);
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    throw;
                }
                _logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Updates a mower's human-readable name (IPR record tag)
        /// </summary>
        public async Task<BasicIprRecord> TryUpdateRoboticsNameAsync(string iprId, string newRoboticsName,
            bool throwException = false)
        {
            try
            {
                // Read as a raw JObject rather than a typed record, so the PUT below sends back
                // every field of the record, including ones no model class maps.
                JObject dynamicRecords =
                    await InternalGetIprRecordsAsync<JObject>(iprId, throwException);
                // Null here means the helper swallowed a failure. This exception then goes to the
                // catch below, so the caller still gets null unless throwException is true.
                if (dynamicRecords == null)
                {
                    throw new JalveLorException($"Could not find a mower record matching IPR id: \"{iprId}\" in IPR");
                }

                // A record without a tags array gets an empty one attached, so the rName tag can
                // always be added to it.
                JArray tags = (JArray)dynamicRecords.GetValue("tags");
                JObject robotTag = null;
                if (tags != null)
                {
                    robotTag = tags.Cast<JObject>().FirstOrDefault(obj => obj["name"].ToString() == "rName");
                }
                else
                {
                    tags = new JArray();
                    dynamicRecords["tags"] = tags;
                }

                if (robotTag == null)
                {
                    // tag may not exist and has to be created
                    robotTag = new JObject()
                    {
                        {"name", "rName"}
                    };
                    tags.Add(robotTag);
                }

                // Sets the value on the existing rName tag or on the newly added one; other tags
                // stay as they were read.
                robotTag["value"] = newRoboticsName;

                var updateRequest =
                    new HttpRequestMessage(HttpMethod.Put, IprBaseUrl + "v2/products/" + iprId);
                updateRequest.Headers.Add("x-api-key", _iprApiKey);
                // The whole edited record, not just the tag, is sent as the PUT body.
                updateRequest.Content = new StringContent(dynamicRecords.ToString(), Encoding.UTF8, "application/json");
                var response = await _httpClient.SendAsync(updateRequest);

                if (response.IsSuccessStatusCode)
                {
                    // The result is built from the locally edited document; the response body is
                    // not read.
                    return JsonConvert.DeserializeObject<BasicIprRecord>(dynamicRecords.ToString());
                }

                throw await JalveLorHttpException.CreateFromResponseAsync(response);
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    throw;
                }
                _logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Queries the product-individual API, which uses its own key plus an x-api-version header,
        /// unlike the IPR calls.
        /// </summary>
        private async Task<ProductIndividualResponse> InternalGetProductIndividualRecordAsync(
            uint serialNumber, bool throwException = false)
        {
            try
            {
                // Filters on a serial-number identifier equal to serialNumber, the robotic lawn
                // mower generic name and TRUSTED data reliability. Several records may still
                // match, and GetMowerRecordAsync chooses among them.
                var request = new HttpRequestMessage(HttpMethod.Get,
                    $"{ProductBaseUrl}productindividuals?" +
                    $"filter=identifiers.type==SERIAL_NO" +
                    $" and identifiers.value=={serialNumber}" +
                    $" and product.tmp_genericNameShort==\"ROBOTIC LAWN MOWER\"" +
                    $" and dataReliability==TRUSTED");
                request.Headers.Add("x-api-key", _productApiKey);
                request.Headers.Add("x-api-version", ProductApiVersion.ToString());
                var response = await _httpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        return stream.DeserializeJsonStream<ProductIndividualResponse>();
                    }
                }

                throw await JalveLorHttpException.CreateFromResponseAsync(response);
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    throw;
                }
                _logger.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// Generic so that TryUpdateRoboticsNameAsync can read the record as a JObject. On a
        /// swallowed failure it returns default(T), which is null for reference types.
        /// </summary>
        private async Task<T> InternalGetIprRecordsAsync<T>(string iprId
            , bool throwException = false)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, IprBaseUrl + "v2/products/" + iprId);
                request.Headers.Add("x-api-key", _iprApiKey);
                var response = await _httpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        return stream.DeserializeJsonStream<T>();
                    }
                }

                throw await JalveLorHttpException.CreateFromResponseAsync(response);
            }
            catch (Exception ex)
            {
                if (throwException)
                {
                    throw;
                }
                _logger.Error(ex);
            }

            return default(T);
        }
    }

    /// <summary>
    /// Shows each tag as "name: value" in the debugger.
    /// </summary>
    [DebuggerDisplay("{Name}: {Value}")]
    public class IprTag
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
