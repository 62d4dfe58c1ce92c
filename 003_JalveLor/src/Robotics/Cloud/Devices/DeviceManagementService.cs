/*
 * Wraps the device back end's REST endpoints. Each public method builds a URL from the base
 * address set in the constructor, serializes its arguments to UTF-8 JSON, sends the request
 * through the shared HttpClient with the caller's credentials, and maps the response to a model, a
 * string map, a flag or raw text. Methods differ in how they report failure: some log and return
 * null or an empty list, while others throw HttpRequestException or DeviceManagementException
 * through AssertResponseAsync. The record-listing methods fetch a list of ids first and then call
 * GetRecordAsync once per id. The only state kept between calls is the client, the base URL and
 * the logger, all fixed at construction.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using JalveLor.Robotics.Cloud.Authentication;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using System.Text;
using NLog;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading;

namespace JalveLor.Robotics.Cloud.Devices
{
    /// <summary>
    /// Make http calls to Device service
    /// </summary>
    public class DeviceManagementService : IDeviceManagementService
    {
        /// <summary>
        /// Default base address; it already ends in a slash, so the constructor leaves it
        /// unchanged.
        /// </summary>
        public const string LiveUrl = "https://cloud-api.example/devices/";

        /// <summary>
        /// Either injected or taken from HttpClientSingleton; every request in the class goes
        /// through it by credential-aware extension calls.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Endpoint paths such as "ping" or "records/" are appended to this string directly, so it
        /// must end in a slash whenever it is not blank.
        /// </summary>
        private readonly string _url;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Sent as the version query parameter on the single and list snapshot requests, but not on
        /// the sample snapshot request.
        /// </summary>
        private const int SnapshotVersion = 6;

        /// <summary>
        /// Both arguments are optional, so the parameterless form talks to LiveUrl through the
        /// shared client.
        /// </summary>
        public DeviceManagementService(string url = LiveUrl, HttpClient httpClient = null)
        {
            _url = url;
            
            if (!string.IsNullOrWhiteSpace(_url))
            {
                _url = !_url.EndsWith("/") ? _url + "/" : _url;
            }
            
            // An injected client takes precedence over the shared instance.
            _client = httpClient ?? HttpClientSingleton.GetInstance();
        }

        /// <summary>
        /// Sends a PATCH to attributes with the fingerprint and attribute maps as two nested
        /// objects, and returns the response body read as a flat string map; a null response or a
        /// failure status yields null, the latter after logging the reason.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, string>> UpdateAttributesAsync(IUserCredentials user, IReadOnlyDictionary<string, string> fingerprint, IReadOnlyDictionary<string, string> attributes, CancellationToken cancel)
        {
            // JObject.FromObject turns each dictionary into an object keyed by its entries, e.g.
            // {"fingerprint":{"serialnumber":"123"},"attributes":{"color":"red"}}.
            var body = new JObject
            {
                {"fingerprint", JObject.FromObject(fingerprint)},
                {"attributes" , JObject.FromObject(attributes)}
            };
            // The method is built from its name and the request goes through
            // SendWithUserCredentialsAsync, since the GET and POST helpers used elsewhere fix
            // their own method.
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), _url + "attributes") {Content = JsonToStringContent(body)};
            var response = await _client.SendWithUserCredentialsAsync(request, user, cancel);
            
            if (response == null)
            {
                return null;
            }
            
            if (!response.IsSuccessStatusCode)
            {
                _logger.Error("Failed to set device configuration: " + (response.ReasonPhrase ?? "Unknown error"));
                return null;
            }

            // The body must be a JSON object whose values convert to strings; anything else makes
            // JObject.Parse or ToObject throw, and nothing here catches that.
            var jsonResponse = JObject.Parse(await response.Content.ReadAsStringAsync());
            
            return jsonResponse.ToObject<Dictionary<string, string>>();            
        }
        
        /// <summary>
        /// Returns true only for a success status; a null response, a failure status or any
        /// exception, cancellation included, is turned into false, and exceptions are logged.
        /// </summary>
        public async Task<bool> PingAsync(IUserCredentials user, CancellationToken cancel)
        {
            try
            {
                var response = await _client.GetWithUserCredentialsAsync(_url + "ping", user, cancel);

                if (response == null)
                {
                    return false;
                }
                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ping failed");
            }

            return false;
        }

        /// <summary>
        /// Posts the query to product/{property} and returns the raw response body; a blank
        /// property name returns null before any request is made.
        /// </summary>
        public async Task<string> GetDevicePropertyAsync(IUserCredentials user, JObject query, string property, CancellationToken cancel)
        {
            if (string.IsNullOrWhiteSpace(property))
            {
                return null;
            }
            
            var stringContent = JsonToStringContent(query);
            // The property name is appended to the path without escaping.
            var response = await _client.PostWithCredentialsAsync(_url + "product/" + property, stringContent, user, cancel);
            
            if (response == null)
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error("Failed to get device property " + property + ": " + response.ReasonPhrase);
                return null;
            }

            // The body is returned unparsed, so a JSON string value reaches the caller with its
            // quotes.
            string content = await response.Content.ReadAsStringAsync();
            _logger.Trace("Got property " + property + " from backend.");
            
            return content;
        }

        /// <summary>
        /// This overload sends the query object as given; both overloads hand their content to the
        /// private GetDeviceRecordAsync, which posts to find/version/2.
        /// </summary>
        public async Task<DeviceRecord> GetDeviceRecordAsync(IUserCredentials user, JObject query, CancellationToken cancel)
        {
            var stringContent = JsonToStringContent(query);
            return await GetDeviceRecordAsync(user, cancel, stringContent);
        }
        public async Task<DeviceRecord> GetDeviceRecordAsync(IUserCredentials user, Fingerprint fingerprint, CancellationToken cancel)
        {
            // The fingerprint is serialized with JsonConvert's default settings before being
            // wrapped as JSON content.
            var stringContent = JsonToStringContent(JsonConvert.SerializeObject(fingerprint));
            return await GetDeviceRecordAsync(user, cancel, stringContent);
        }

        /// <summary>
        /// Posts the query to product and flattens the top-level JSON object into a string map; a
        /// null response or a failure status yields null, and a blank body yields an empty map.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, string>> GetDevicePropertiesAsync(IUserCredentials user, JObject query, CancellationToken cancel)
        {
            var stringContent = JsonToStringContent(query);
            var response = await _client.PostWithCredentialsAsync(_url + "product", stringContent, user, cancel);
            
            if (response == null)
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error("Failed to get device properties: " + response.ReasonPhrase);
                return null;
            }

            string content = await response.Content.ReadAsStringAsync();

            Dictionary<string, string> properties = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(content))
            {
                return properties;
            }

            // Nested values keep their JSON text through ToString, e.g. {"a":1,"b":{"c":2}} gives
            // a = "1" and b = the indented text of the inner object; a body that is not an object
            // makes JObject.Parse throw.
            foreach(var property in JObject.Parse(content))
            {
                properties.Add(property.Key, property.Value.ToString());
            }

            return properties;
        }

        /// <summary>
        /// Posts the serial numbers as a JSON array to finddevices and deserializes a list of
        /// identifications; a failure status, an empty body or a parse error is logged and returns
        /// null.
        /// </summary>
        public async Task<IReadOnlyCollection<DeviceIdentification>> FindDevicesIdentificationBySerialNumbersAsync(List<int> serialNumbers, IUserCredentials user, CancellationToken cancellationToken)
        {
            var url = _url + "finddevices";

            try
            {
                var response = await _client.PostJsonWithCredentialsAsync(url, serialNumbers, user, cancellationToken);
        
                if (!response.IsSuccessStatusCode)
                {
                    // Thrown only to reach the catch below, which turns it into a logged null
                    // result.
                    throw new HttpRequestException(response.ReasonPhrase);
                }
        
                string content = await response.Content.ReadAsStringAsync();
        
                if (string.IsNullOrEmpty(content))
                {
                    throw new JalveLorHttpContentEmptyException("Response content was empty from " + url);
                }

                // Only errors on the member named MowerDeviceType, compared without regard to
                // case, are marked as handled; any other deserialization error still reaches the
                // catch and yields null.
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings
                {
                    Error = (_, args) =>
                    {
                        if (string.Equals(args.ErrorContext.Member as string, "MowerDeviceType", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // There was deserialization error on mower device type deprecation. We don't care about it.
                            args.ErrorContext.Handled = true;
                        }
                    }
                };

                return JsonConvert.DeserializeObject<List<DeviceIdentification>>(content, jsonSettings);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to fetch device data: " + e.Message + ".");
                return null;
            }
        }

        /// <summary>
        /// Fetches the ids of records matching a property and value, then loads each full record
        /// with GetRecordAsync. Both strings are trimmed, so null for either throws before any
        /// request, and both go into the path unescaped: (" serialnumber ", "42 ", 10, true)
        /// requests records/serialnumber/42?max=10&amp;desc=True.
        /// </summary>
        public async Task<IEnumerable<MinimalTestRecord>> GetRecordsAsync(IUserCredentials user, string propertyFilter, string value, int maxCount, bool orderByDesc, CancellationToken cancel)
        {
            propertyFilter = propertyFilter.Trim();
            value = value.Trim();

            var url = $"{_url}records/{propertyFilter}/{value}?max={maxCount}&desc={orderByDesc}";
            var response = await _client.GetWithUserCredentialsAsync(url, user, cancel);
            
            if (response == null)
            {
                return null;
            }
        
            // A failure status throws to the caller, because this method has no outer catch; a
            // null response, by contrast, returns null.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(response.ReasonPhrase);
            }
        
            string content = await response.Content.ReadAsStringAsync();
        
            var list = new List<MinimalTestRecord>();
            
            // The body must be a JSON array. Each element is handled in its own try, so a bad
            // element, or an exception rethrown by GetRecordAsync for one id, is logged and
            // skipped while the rest are still read.
            foreach (var recordId in JArray.Parse(content))
            {
                try
                {
                    var id = JsonConvert.DeserializeObject<MinimalTestRecord>(recordId.ToString());

                    // Elements without an id, or whose id is Guid.Empty, are skipped without any
                    // request.
                    if (id?.Id == null || id.Id == Guid.Empty)
                    {
                        continue;
                    }

                    // Records are fetched one after another, so n ids cost n sequential requests;
                    // a 404 makes GetRecordAsync return null, and that id is dropped.
                    var record = await GetRecordAsync(user, id.Id.ToString(), cancel);

                    if (record != null)
                    {
                        list.Add(record);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("Invalid device record.");
                    _logger.Error(e);
                }
            }

            return list;
        }

        /// <summary>
        /// Posts the serial number to records. By default it returns full records fetched one per
        /// id; with getRecordReference set, it returns the minimal entries from the listing itself
        /// without further requests. A failing entry is logged and skipped, while a failure status
        /// or an unparsable listing is logged and rethrown.
        /// </summary>
        public async Task<IEnumerable<MinimalTestRecord>> GetDeviceRecordsAsync(IUserCredentials user, string serialNumber, CancellationToken cancel, bool getRecordReference = false)
        {
            try
            {
                var content = new JObject {{"serialnumber", serialNumber}};
                var response = await _client.PostWithCredentialsAsync($"{_url}records", JsonToStringContent(content), user, cancel);

                if (response == null)
                {
                    return null;
                }

                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(response.ReasonPhrase);
                }

                string responseText = await response.Content.ReadAsStringAsync();
                var records = JArray.Parse(responseText);
                var list = new List<MinimalTestRecord>();

                foreach (var record in records)
                {
                    try
                    {
                        var minimalRecord = JsonConvert.DeserializeObject<MinimalTestRecord>(record.ToString());

                        if (minimalRecord?.Id == null || minimalRecord.Id == Guid.Empty)
                        {
                            continue;
                        }

                        if (!getRecordReference)
                        {
                            var currentRecord = await GetRecordAsync(user, minimalRecord.Id.ToString(), cancel);
                            if (currentRecord != null)
                            {
                                list.Add(currentRecord);
                            }
                        }
                        else
                        {
                            list.Add(minimalRecord);
                        }
                    }
                    catch (Exception)
                    {
                        // Only the message is logged for a skipped entry, not the exception
                        // itself.
                        _logger.Error("Invalid device record.");
                    }
                }

                return list;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                _logger.Error("Get device records failed");
                // Rethrowing with throw; keeps the original stack trace, including that of the
                // HttpRequestException raised for a failure status.
                throw;
            }
        }

        /// <summary>
        /// Never returns null. On a failure status or an exception it returns the list as filled so
        /// far, which can be partial if TestResult.Parse throws midway through the results.
        /// </summary>
        public async Task<List<TestResult>> GetTestResults(IUserCredentials user, string serialNumber, CancellationToken cancel, int count = 0, string[] sources = null)
        {
            var testResults = new List<TestResult>();
            
            try
            {
                // With the default count of 0 and sources {"a","b"}, the URL becomes
                // test/123?count=0&compact=false&sources=a,b; when sources is null the sources
                // parameter is left out.
                string url = $"{_url}test/{serialNumber}?count={count}&compact=false";

                if (sources != null)
                {
                    url += "&sources=" + string.Join(",", sources);
                }

                var response = await _client.GetWithUserCredentialsAsync(url, user, cancel);
        
                _logger.Trace("Getting test results: " + url);
                
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error(response.ReasonPhrase);
                    return testResults;
                }
        
                string content = await response.Content.ReadAsStringAsync();
                // Each element of the parsed token is handed to a fresh TestResult through its
                // Parse method, in response order.
                var json = JToken.Parse(content);
                
                foreach (var jsonResult in json)
                {
                    var testResult = new TestResult();
                    testResult.Parse(jsonResult);
                    testResults.Add(testResult);
                }
            }
            catch (InvalidCastException)
            {
                _logger.Error("Could not convert test results.");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return testResults;
        }

        /// <summary>
        /// Fetches one snapshot by serial number and id at SnapshotVersion; a failure status or any
        /// exception is logged and null is returned.
        /// </summary>
        public async Task<SnapshotModel> GetSnapshotAsync(IUserCredentials user, string serialNumber, string snapshotId, CancellationToken cancel)
        {
            try
            {
                var url = $"{_url}snapshot/{serialNumber}/{snapshotId}?version={SnapshotVersion}";
                var response = await _client.GetWithUserCredentialsAsync(url, user, cancel);
        
                _logger.Trace("Getting snapshot: " + url);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error(response.ReasonPhrase);
                    return null;
                }
        
                string content = await response.Content.ReadAsStringAsync();
                
                try
                {
                    return JsonConvert.DeserializeObject<SnapshotModel>(content);
                }
                catch (InvalidCastException)
                {
                    _logger.Error("Could not convert seltedor snapshot.");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return null;
        }
        
        /// <summary>
        /// Lists snapshots for a serial number, passing count through unchanged (0 by default). A
        /// failure status or an exception returns an empty list rather than null.
        /// </summary>
        public async Task<List<SnapshotModel>> GetSnapshotsAsync(IUserCredentials user, string serialNumber, CancellationToken cancel, int count = 0)
        {
            try
            {
                var url = $"{_url}snapshot/{serialNumber}?version={SnapshotVersion}&count={count}";
                var response = await _client.GetWithUserCredentialsAsync(url, user, cancel);
        
                _logger.Trace("Getting snapshots: " + url);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error(response.ReasonPhrase);
                    return new List<SnapshotModel>();
                }
                
                // Every deserialization error is logged and marked as handled, so a malformed
                // entry does not abort the rest of the list.
                return JsonConvert.DeserializeObject<List<SnapshotModel>>(await response.Content.ReadAsStringAsync(), new JsonSerializerSettings
                {
                    Error = (_, args) =>
                    {
                        _logger.Error("Failed parsing snapshot, Error: " + args.ErrorContext.Error.Message);
                        args.ErrorContext.Handled = true;
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e);
                
                return new List<SnapshotModel>();
            }
        }

        /// <summary>
        /// Requests up to count sample snapshots between two dates. Only the date part of each
        /// bound is sent, as yyyy-MM-dd, so any time of day is dropped. Failure behaves as in
        /// GetSnapshotsAsync.
        /// </summary>
        public async Task<List<SnapshotModel>> GetSampleSnapshotsAsync(IUserCredentials user, string serialNumber, DateTime from, DateTime to, int count, CancellationToken cancel)
        {
            var fromDate = from.ToString("yyyy-MM-dd");
            var toDate = to.ToString("yyyy-MM-dd");

            try
            {
                var url = $"{_url}snapshot/{serialNumber}/sample?requestedCount={count}&from={fromDate}&to={toDate}";
                var response = await _client.GetWithUserCredentialsAsync(url, user, cancel);
                
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error(response.ReasonPhrase);
                    return new List<SnapshotModel>();
                }
                
                return JsonConvert.DeserializeObject<List<SnapshotModel>>(await response.Content.ReadAsStringAsync(), new JsonSerializerSettings
                {
                    Error = (_, args) =>
                    {
                        _logger.Error("Failed parsing snapshot, Error: " + args.ErrorContext.Error.Message);
                        args.ErrorContext.Handled = true;
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e);
                
                return new List<SnapshotModel>();
            }
        }

        /// <summary>
        /// Refuses a snapshot whose fingerprint is missing or has serial number "0" with a
        /// NotAcceptable DeviceManagementException before any request; otherwise it posts the
        /// snapshot to snapshot, and AssertResponseAsync turns a failure status into an exception.
        /// </summary>
        public async Task SendSnapshotAsync(IUserCredentials user, SnapshotModel snapshot, CancellationToken cancel)
        {
            if (snapshot.Fingerprint == null || snapshot.Fingerprint.Serialnumber == "0")
            {
                throw new DeviceManagementException(HttpStatusCode.NotAcceptable, "Preventing upload to backend. Snapshot fingerprint is not valid.");
            }

            var stringContent = JsonToStringContent(JsonConvert.SerializeObject(snapshot));
            await AssertResponseAsync(await _client.PostWithCredentialsAsync(_url + "snapshot", stringContent, user, cancel));
        }

        /// <summary>
        /// Posts the serial number and encrypted pin to pin/get and returns the body parsed as an
        /// integer. A failure status throws through AssertResponseAsync, and a body that is not a
        /// plain integer makes int.Parse throw.
        /// </summary>
        public async Task<int> DecryptPinAsync(IUserCredentials user, string serialNumber, string encryptedPin, CancellationToken cancel)
        {
            var stringContent = JsonToStringContent(new JObject
            {
                {"serialnumber", serialNumber }, { "encryptedpin", encryptedPin }
            });

            var response = await _client.PostWithCredentialsAsync($"{_url}pin/get", stringContent, user, cancel);
            
            await AssertResponseAsync(response);
            string content = await response.Content.ReadAsStringAsync();

            return int.Parse(content);
        }

        /// <summary>
        /// Posts the test result JSON to the base URL itself. A failure status becomes a
        /// DeviceManagementInvalidRecordException carrying the status code, a message and the
        /// record JSON.
        /// </summary>
        public async Task SendRecordAsync(IUserCredentials user, TestResult result, CancellationToken cancel)
        {
            string serialNumber;

            if (!result.Fingerprint.Any())
            {
                // The refusal fires only when the fingerprint is empty and the state exists
                // without a serialnumber entry. When GetState returns null, the null-conditional
                // result is not false, and the upload goes ahead.
                if (result.GetState()?.TryGetValue("serialnumber", out serialNumber) == false)
                {
                    throw new JalveLorException("TestResult contained no fingerprint and no serialnumber in state. Preventing upload to backend.");
                }
            }

            var stringContent = JsonToStringContent(result.ToJson());
            
            var response = await _client.PostWithCredentialsAsync(_url ?? "", stringContent, user, cancel);

            if (!response.IsSuccessStatusCode)
            {
                var message = response.ReasonPhrase;

                try
                {
                    // When the body can be read, its text replaces the reason phrase as the
                    // message; a read failure keeps the reason phrase.
                    message = serialNumber = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {
                    // ignore
                }

                throw new DeviceManagementInvalidRecordException(response.StatusCode, message, result.ToJson());
            }
        }

        /// <summary>
        /// Builds a passed TestResult from the fingerprint, the source and the config entries,
        /// posts it to the base URL, and returns whether the status was a success.
        /// </summary>
        public async Task<bool> UploadNewRecordAsync(IUserCredentials user, Dictionary<string, string> defaultFingerprint, Dictionary<string, string> config, string source, CancellationToken cancel, bool throwExceptions = false)
        {
            string serialNumber;

            // For an empty fingerprint TryGetValue is always false, so the guard fires exactly
            // when the fingerprint is empty; it then throws or returns false depending on
            // throwExceptions.
            if (!defaultFingerprint.Any() && !defaultFingerprint.TryGetValue("serialnumber", out serialNumber))
            {
                if (throwExceptions)
                {
                    throw new JalveLorException("TestResult contained no fingerprint and no serialnumber in state. Preventing upload to backend.");
                }

                return false;
            }

            var result = new TestResult(defaultFingerprint)
                             {
                                 Source = source
                             };

            foreach (var conf in config)
            {
                // Each config entry becomes a state entry of the result before it is serialized.
                result.SetState(conf.Key, conf.Value);
            }

            result.Passed = true;

            var stringContent = JsonToStringContent(result.ToJson());

            var response = await _client.PostWithCredentialsAsync(_url, stringContent, user, cancel);

            // A failure status is reported only as false, without reading the body or throwing,
            // unlike SendRecordAsync.
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Posts the fingerprint and the new value to accesskey/set/{name}. An unknown key throws
        /// ArgumentException from GetKeyName before any request, and a failure status throws
        /// through AssertResponseAsync.
        /// </summary>
        public async Task<bool> SetAccessKeyAsync(IUserCredentials user, IReadOnlyDictionary<string, string> fingerprint, DeviceAccessKey key, string value, CancellationToken cancel)
        {
            var name = GetKeyName(key);
            var JFingerprint = ToJObject(fingerprint);

            var stringContent = JsonToStringContent(new JObject
            {
                {"device", JFingerprint},
                {"value", value}
            });
            
            var response = await _client.PostWithCredentialsAsync($"{_url}accesskey/set/{name}", stringContent, user, cancel);
            await AssertResponseAsync(response);

            string json = await response.Content.ReadAsStringAsync();
            
            // The result is true only when the whole body is ok in any letter case; a JSON-quoted
            // ok or a body with a trailing newline gives false.
            return json.ToLower() == "ok";
        }

        /// <summary>
        /// Posts the fingerprint to accesskey/get/{name} and returns the raw body as the key value;
        /// a failure status throws through AssertResponseAsync.
        /// </summary>
        public async Task<string> GetAccessKeyAsync(IUserCredentials user, IReadOnlyDictionary<string, string> fingerprint, DeviceAccessKey key, CancellationToken cancel)
        {
            var name = GetKeyName(key);
            var stringContent = JsonToStringContent(ToJObject(fingerprint));
            var response = await _client.PostWithCredentialsAsync($"{_url}accesskey/get/{name}", stringContent, user, cancel);
            
            await AssertResponseAsync(response);

            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Lists changelog entries for a serial number, optionally narrowed by a record id, e.g.
        /// devicechangelog/123?deviceRecordId=abc. A failure status or an exception is logged and
        /// returns null.
        /// </summary>
        public async Task<List<DeviceChangelogRecord>> GetDeviceChangelogAsync(IUserCredentials user, string serialNumber, CancellationToken cancellationToken, string deviceRecordId = null)
        {
            var url = _url + "devicechangelog/" + serialNumber;
            
            if (!string.IsNullOrEmpty(deviceRecordId))
            {
                url += "?deviceRecordId=" + deviceRecordId;
            }
            
            try
            {
                var response = await _client.GetWithUserCredentialsAsync(url, user, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Error(response.ReasonPhrase);
                    return null;
                }

                return JsonConvert.DeserializeObject<List<DeviceChangelogRecord>>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                _logger.Error(e);                
            }

            return null;
        }

        public async Task<IEnumerable<string>> GetRandomSerialNumbersAsync(int deviceType, int deviceVariant, IEnumerable<string> productNumbers, int maxCount,
                                                                           IEnumerable<string> serialNumbersToExclude, IUserCredentials user, CancellationToken cancellationToken)
        {
            // Product numbers are joined with commas for the pnc parameter, e.g. ["A1","B2"] gives
            // pnc=A1,B2, while the serial numbers to exclude travel in the JSON body.
            var json = string.Join(",", productNumbers);

            var url = $"{_url}devices/random?deviceType={deviceType}&deviceVariant={deviceVariant}&pnc={json}&count={maxCount}";

            try
            {
                var response = await _client.PostJsonWithCredentialsAsync(url, serialNumbersToExclude, user, cancellationToken);
        
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(response.ReasonPhrase);
                }
                
                string content = await response.Content.ReadAsStringAsync();
        
                if (string.IsNullOrEmpty(content))
                {
                    throw new JalveLorHttpContentEmptyException($"Response content was empty from {url}");
                }

                return JsonConvert.DeserializeObject<List<string>>(content);
            }
            catch (Exception e)
            {                
                // Every failure, including a failure status and an empty body, ends here and
                // yields null.
                _logger.Error(e, "Failed to get random serial numbers: " + e.Message + ".");
                
                return null;
            }
        }

        /// <summary>
        /// Does nothing on success. On failure it takes the message from the statusMessage field of
        /// a JSON body, which is null when that field is absent. The exception filter keeps the
        /// DeviceManagementException thrown inside the try from being caught again; any other
        /// error, such as a body that is not a JSON object, falls back to the reason phrase.
        /// </summary>
        private static async Task AssertResponseAsync(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                try
                {
                    var content = JObject.Parse(await response.Content.ReadAsStringAsync());
                    throw new DeviceManagementException(response.StatusCode, content["statusMessage"]?.ToString());
                }

                catch (Exception e) when (!(e is DeviceManagementException))
                {
                    throw new DeviceManagementException(response.StatusCode, response.ReasonPhrase);
                }
            }
        }

        /// <summary>
        /// Copies each pair as a string property, so values stay strings even when they look
        /// numeric, e.g. "5" stays "5" rather than becoming 5.
        /// </summary>
        private static JObject ToJObject(IReadOnlyDictionary<string, string> source)
        {
            var target = new JObject();

            foreach (var kv in source)
            {
                target.Add(kv.Key, kv.Value);
            }

            return target;
        }

        /// <summary>
        /// Maps the three known enum values to path segments; any other value, such as an integer
        /// cast outside the enum, throws ArgumentException.
        /// </summary>
        private static string GetKeyName(DeviceAccessKey key)
        {
            switch (key)
            {
                case DeviceAccessKey.Primary:
                    return "primary";
                case DeviceAccessKey.Secondary:
                    return "secondary";
                case DeviceAccessKey.Global:
                    return "global";
            }

            throw new ArgumentException($"{key} is not a valid access key.");
        }

        private static StringContent JsonToStringContent(JObject jsonObj)
        {
            // JObject.ToString produces indented text; the string overload below sends its text
            // exactly as given.
            return new StringContent(jsonObj.ToString(), Encoding.UTF8, "application/json");
        }

        private static StringContent JsonToStringContent(string jsonText)
        {
            return new StringContent(jsonText, Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Used by both public overloads, whose different parameter order keeps the three
        /// signatures distinct. It posts to find/version/2 and deserializes the body into a
        /// DeviceRecord; a null response or a failure status yields null, the latter logged with
        /// the same message GetDevicePropertiesAsync uses.
        /// </summary>
        private async Task<DeviceRecord> GetDeviceRecordAsync(IUserCredentials user, CancellationToken cancel, StringContent stringContent)
        {
            var response = await _client.PostWithCredentialsAsync(_url + "find/version/2", stringContent, user, cancel);
            
            if (response == null)
            {
                return null;
            }

            if (!response.IsSuccessStatusCode)
            {
                _logger.Error("Failed to get device properties: " + response.ReasonPhrase);
                return null;
            }

            string content = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<DeviceRecord>(content);
        }

        /// <summary>
        /// Loads one full record by id. A null response, a 404 or a blank body all yield null, so
        /// callers treat the record as absent. Any other failure status, or any exception, is
        /// logged and rethrown, and the listing methods catch it for each element.
        /// </summary>
        private async Task<MinimalTestRecord> GetRecordAsync(IUserCredentials user, string recordId, CancellationToken cancel)
        {
            try
            {
                var response = await _client.GetWithUserCredentialsAsync(_url + "records/" + recordId, user, cancel);
                
                if (response == null)
                {
                    return null;
                }

                if (!response.IsSuccessStatusCode)
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    
                    throw new HttpRequestException(response.ReasonPhrase);
                }

                string content = await response.Content.ReadAsStringAsync();

                if (string.IsNullOrWhiteSpace(content))
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<MinimalTestRecord>(content);

            }
            catch (Exception)
            {
                _logger.Error("Get device records failed");
                throw;
            }
        }
    }
}
