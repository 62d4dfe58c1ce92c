using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NLog;

using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Robotics.Cloud.Devices
{
    /// <summary>
    /// Represents a test log outcome.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TestResult
    {
        private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Represents a internal version number of the <see cref="TestResult"/> class.
        /// </summary>
        public const int CurrentVersion = 2;

        // The state of the test log, is in place for providing arbitrary data during the test.
        [JsonProperty("version")]
        public int Version { get; protected set; } = CurrentVersion;
        [JsonProperty("parts")]
        public Cpms.PartCollection Parts { get; set; } = new Cpms.PartCollection();

        protected Dictionary<string, string> _state;

        private List<TestCase> _tests;
        private Dictionary<string, string> _fingerprint;
        private IReadOnlyDictionary<string, Dictionary<string, string>> _resources;
        private Dictionary<string, string> _defaultFingerprint;
        private readonly List<Func<TestResult, JObject, JObject>> _serializeCallbacks = new List<Func<TestResult, JObject, JObject>>();

        public TestResult(IReadOnlyDictionary<string, string>? defaultFingerprint = null)
        {
            _tests = new();
            _state = new();
            Tags = new();
            _resources = new Dictionary<string, Dictionary<string, string>>();

            _defaultFingerprint = new();

            if (defaultFingerprint != null)
            {
                foreach (var kvp in defaultFingerprint)
                {
                    _defaultFingerprint.Add(kvp.Key, kvp.Value);
                }
            }


            // The live fingerprint is a separate copy of the defaults, so later edits never touch
            // _defaultFingerprint and ClearFingerprint can always restore it.
            _fingerprint = new(_defaultFingerprint);
        }

        /// <summary>
        /// Gets or sets the unique idenfifier of this test log.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        public string SnapshotRef { get; set; }
        /// <summary>
        /// Gets or sets the identifier of the source from which this test log originates.
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; set; }
        /// <summary>
        /// Gets or sets the version of the source from which this test log originates.
        /// </summary>
        [JsonProperty("sourceVersion")]
        public string SourceVersion { get; set; }
        /// <summary>
        /// Gets or sets the type of the test log. This type defines its used to imply the possibility of tests and fingerprint items.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// Gets or sets the date and time of execution.
        /// </summary>
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }
        /// <summary>
        /// Gets a list of tags descriping the test.
        /// </summary>
        [JsonProperty("tags")]
        public List<string> Tags { get; private set; }
        /// <summary>
        /// Gets a dictionary of key-value-pairs identifying the test that was performed.
        /// </summary>
        [JsonProperty("fingerprint")]
        public IReadOnlyDictionary<string, string> Fingerprint { get { return _fingerprint; } }
        /// <summary>
        /// Gets an enumuration of test cases contained in this log.
        /// </summary>
        [JsonProperty("tests")]
        public IReadOnlyList<TestCase> Tests { get { return _tests; } }
        /// <summary>
        /// Gets or sets a value indicating whether all of the tests passed or not.
        /// </summary>
        [JsonProperty("passed")]
        public bool Passed { get; set; }
        /// <summary>
        /// Gets or sets the execution duration.
        /// </summary>
        [JsonProperty("duration")]
        public int Duration { get; set; }
        /// <summary>
        /// Gets or sets the identifer of the bundle that is being tested.
        /// </summary>
        [JsonProperty("bundle")]
        public string TestBundle { get; set; }
        /// <summary>
        /// Gets or sets the production packet identifier provided as an argument to the session.
        /// </summary>
        [JsonProperty("productionpacket")]
        public string ProductionPacket { get; set; }
        /// <summary>
        /// Gets or sets the identifier of the test station.
        /// </summary>
        [JsonProperty("stationId")]
        public string TestStationId { get; set; }
        /// <summary>
        /// Gets or sets a value indicating wether the test operation was canceled or not. If <see cref="Passed"/> is <c>true</c>, this value must be <c>false</c>.
        /// </summary>
        [JsonProperty("canceled")]
        public bool Canceled { get; set; }
        /// <summary>
        /// Gets a dictionary of dependency resources.
        /// </summary>
        [JsonProperty("resources")]
        public IReadOnlyDictionary<string, Dictionary<string, string>> Resources => GetResources();
        /// <summary>
        /// Gets a value indicating the id of the snapshot
        /// </summary>
        [JsonProperty("snapshot")]
        public string? SnapshotId { get; private set; }

        public IReadOnlyDictionary<string, string> Product => Fingerprint;
        /// <summary>
        /// Reset the Fingerprint data
        /// </summary>
        public void ClearFingerprint()
        {
            _fingerprint.Clear();
            foreach (var kvp in _defaultFingerprint)
            {
                _fingerprint.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Add a new Key-Value pair to the Fingerprint.  If the key already exists, a new value will replace the data.
        /// </summary>
        /// <param name="key">The Key to Add or Change</param>
        /// <param name="value">The Value to add or change. Empty or null values will clear the existing value, "0" will revert it to its default value</param>
        public void AddOrUpdateFingerprint(string key, string value)
        {
            // clear or revert
            if (string.IsNullOrWhiteSpace(value) || value == "0")
            {
                if (_fingerprint.ContainsKey(key))
                {
                    _fingerprint.Remove(key);
                }
                if (_defaultFingerprint.ContainsKey(key))
                {
                    _fingerprint.Add(key, _defaultFingerprint[key]);
                }

                return;
            }
            // Overwrite
            if (_fingerprint.ContainsKey(key))
            {
                _fingerprint[key] = value;
                return;
            }

            _fingerprint.Add(key, value);
        }
        /// <summary>
        /// Replaces the Fingerprint with the identifiers of the given device fingerprint.
        /// </summary>
        /// <param name="fingerprint">The device fingerprint to take the identifiers from.</param>
        public void AddOrUpdateFingerprint(JalveLor.Robotics.Models.Snapshot.DeviceInformation.Fingerprint fingerprint)
        {
           var identifiers = new Dictionary<string, string>
            {
                { "serialnumber", fingerprint.Serialnumber },
                { "mainboarduid", fingerprint.MainBoardUId },
                { "comboarduid", fingerprint.ComboardUId},
                { "mmiboarduid", fingerprint.MmiBoardUId },
                { "ultrasonicboarduid", fingerprint.UltrasonicBoardUId }
            };
            // The dictionary is replaced rather than merged, so keys set earlier and defaults are
            // dropped; ClearFingerprint still restores the defaults afterwards.
            _fingerprint = identifiers;
        }

        public string GetFilenameWithoutExtension()
        {
            return Id;
        }

        /// <summary>
        /// Parses the JSON object into a <see cref="TestResult"/> class.
        /// </summary>
        /// <param name="item">The parsable JSON object.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="InvalidCastException"/>
        public virtual void Parse(JToken item)
        {
            if (item.Type != JTokenType.Object)
                throw new InvalidCastException("JSON type was not an object");

            Id = AssertType<string>(item, "id", JTokenType.String);
            DateTime = AssertDate(item, "dateTime");
            SnapshotId = AssertType<string>(item, "snapshot", JTokenType.String);
            // SnapshotRef is read from the same "snapshot" property as SnapshotId, and ToJson
            // writes SnapshotRef back under that name, so a round trip keeps them equal.
            SnapshotRef = AssertType<string>(item, "snapshot", JTokenType.String);
            // A missing or null property yields default(T), so an absent "version" parses as 0
            // rather than CurrentVersion.
            Version = AssertType<int>(item, "version", JTokenType.Integer);
            Source = AssertType<string>(item, "source", JTokenType.String);
            SourceVersion = AssertType<string>(item, "sourceVersion", JTokenType.String);
            Tags = AssertStringArray(item, "tags");
            // This replaces the fingerprint outright, so the default fingerprint given to the
            // constructor is not merged in until ClearFingerprint or a revert through
            // AddOrUpdateFingerprint.
            _fingerprint = AssertStringDictionary(item, "fingerprint");
            _state = AssertStringDictionary(item, "state");
            Passed = AssertType<bool>(item, "passed", JTokenType.Boolean);
            Duration = AssertType<int>(item, "duration", JTokenType.Integer);
            TestBundle = AssertType<string>(item, "bundle", JTokenType.String);
            ProductionPacket = AssertType<string>(item, "productionpacket", JTokenType.String);
            TestStationId = AssertType<string>(item, "stationId", JTokenType.String);
            Canceled = AssertType<bool>(item, "canceled", JTokenType.Boolean);
            // ParseTestCases throws when "tests" is missing or not an array, unlike the other
            // properties here, which fall back to defaults; a record without a test list cannot be
            // parsed.
            _tests = ParseTestCases(item, "tests");
            Type = AssertType<string>(item, "type", JTokenType.String);
            Parts = AssertType<Cpms.PartCollection>(item, "parts", JTokenType.Object);
            LoadResources(ResourceAttachment.Parse(item));
        }

        /// <summary>
        /// Serializes the instance into a JSON document.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            var json = new JObject
            {
                { "id", Id },
                { "snapshot", SnapshotRef },
                { "version", Version },
                { "source", Source },
                { "sourceVersion", SourceVersion },
                { "dateTime", DateTime.ToString("o") },
                { "tags", ToJToken(Tags) },
                { "fingerprint", ToJToken(Fingerprint) },
                { "passed", Passed },
                { "duration", Duration },
                { "bundle", TestBundle },
                { "productionpacket", ProductionPacket },
                { "stationId", TestStationId },
                { "canceled", Canceled },
                { "type", Type },
                { "state", ToJToken(_state) },
                { "tests", SerializeTestCases() },
                { "resources", JObject.FromObject(Resources) }
            };

            // "parts" is written only when something was added or removed, so an empty collection
            // is left out of the JSON.
            if (PartsExist)
                json.Add("parts", JObject.FromObject(Parts));

            return json.ToString();
        }

        /// <summary>
        /// Parts can be null after Parse when the JSON has no "parts" property, hence the null
        /// check.
        /// </summary>
        private bool PartsExist => Parts != null && (Parts.Added.Any() || Parts.Removed.Any());

        public void AddTag(string tag)
        {
            Tags.Add(tag);
        }

        /// <summary>
        /// Set a production state value in the TestResult. The state can be used to store "persistent" data for the different stations in the production line.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetState(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
                return;

            // A serial number of "0" is ignored here, so the existing state value is kept rather
            // than overwritten or cleared.
            if (key == "serialnumber" && value == "0")
                return;

            // A blank value removes an existing key and is never stored as a new one, so the state
            // only ever holds non-blank values.
            if (_state.ContainsKey(key))
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    _state.Remove(key);
                }
                else
                {
                    _state[key] = value;
                }
                return;
            }

            if (!string.IsNullOrWhiteSpace(value))
                _state.Add(key, value);
        }

        /// <summary>
        /// Returns the state within this test result as a dictionary
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetState()
        {
            return _state;
        }

        /// <summary>
        /// Adds an assertion to this log. If no corresponding test case exists, one will be created with result automatically
        /// inferred from the assertion. Additionally, if the assertion was not passed and the test case already has passed assertions, the
        /// test result will be converted to a failed one.
        /// </summary>
        /// <param name="testCase">The name of the test case.</param>
        /// <param name="assert">The assertion to add.</param>
        /// <exception cref="ArgumentNullException"/>
        public void AddAssert(string testCase, TestAssert assert)
        {
            TestCase target = null;

            foreach (var tc in Tests)
            {
                // Test case ids are the lower-cased, trimmed name, so "Motor " and "motor" refer
                // to the same case.
                if (tc.Id == testCase.ToLower().Trim())
                {
                    target = tc;
                    break;
                }
            }

            if (target == null)
            {
                target = new TestCase()
                {
                    Id = testCase.ToLower().Trim(),
                    Name = testCase,
                    Asserts = new List<TestAssert>(),
                    Description = new List<string>(),
                    Result = assert.Passed ? "passed" : "failed",
                };

                // Only failing assertions add their description, so a case that has only passed
                // assertions has an empty description list.
                if (!assert.Passed)
                    target.Description.Add(assert.Description);

                _tests.Add(target);
            }
            else if (!assert.Passed)
            {
                UpdateParentOnFail(target, assert);
            }

            target.Asserts.Add(assert);
            // The case duration is recomputed as the sum of all its assertions, so asserts with
            // durations 10 and 25 give 35, replacing any earlier value.
            target.Duration = target.Asserts.Sum(a => a.Duration);
        }

        /// <summary>
        /// Updates the parent element (ex. the testcase class) if a test fails
        /// </summary>
        /// <param name="parent">test case</param>
        /// <param name="assert">Assertion within the test case</param>
        /// <exception cref="ArgumentNullException"/>
        public void UpdateParentOnFail(TestCase parent, TestAssert assert)
        {
            parent.Result = "failed";
            parent.Description.Add(assert.Description);
        }

        /// <summary>
        /// Adds a test case to this log. The name of the TestCase must be unique within the TestLog.
        /// If another test with the same name has been added, a new test case creation will be aborted.
        /// </summary>
        /// <param name="result">The result of the test. These are the only valid values: <c>failed</c>, <c>passed</c>, <c>inconclusive</c>.</param>
        /// <param name="name">The name of the test case.</param>
        /// <param name="description">A description describing the test case outcome.</param>
        /// <param name="duration">The execution duration in milliseconds.</param>
        public void AddTestCase(string result, string name, string description, int duration)
        {
            AddTestCase(result, name, new List<string> { description }, duration);
        }

        /// <summary>
        /// Adds a test case to this log. The name of the TestCase must be unique within the TestLog.
        /// If another test with the same name has been added, a new test case creation will be aborted.
        /// </summary>
        /// <param name="result">The result of the test. These are the only valid values: <c>failed</c>, <c>passed</c>, <c>inconclusive</c>.</param>
        /// <param name="name">The name of the test case.</param>
        /// <param name="description">A description describing the test case outcome.</param>
        /// <param name="duration">The execution duration in milliseconds.</param>
        public void AddTestCase(string result, string name, List<string> description, int duration)
        {
            var entry = new TestCase()
            {
                Id = name.ToLower().Trim(),
                Asserts = new List<TestAssert>(),
                Description = new List<string>(description),
                Name = name,
                Result = result,
                Duration = duration
            };

            // A single blank description, as the one-string overload produces from an empty
            // argument, is dropped so the case serializes with an empty list.
            if (entry.Description.Count == 1
            && string.IsNullOrWhiteSpace(entry.Description[0]))
            {
                entry.Description.Clear();
            }

            // If the id already exists the new entry is silently discarded; the existing case is
            // not updated.
            var index = _tests.FindIndex(x => x.Id == entry.Id);
            if (index < 0)
            {
                _tests.Add(entry);
            }
        }
        // Remove a testcase with the given ID from the _tests

        public void RemoveTestCase(string id)
        {
            TestCase entry = _tests.FirstOrDefault(x => x.Id == id);
            if (entry != null)
                _tests.Remove(entry);
        }
        /// <summary>
        /// Determines if the TestResult has been initialized with any data.
        /// </summary>
        /// <returns>It is considered empty if it contains neither a fingerprint nor any tests; otherwise <c>false</c>.</returns>
        public bool IsEmpty()
        {
            // Tags, state and parts are not considered, so a result holding only those still
            // counts as empty.
            return Tests.Count == 0 && Fingerprint.Count == 0;
        }

        /// <summary>
        /// Adds a product to the list of product in the test session
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public Cpms.Part AddPart(Cpms.Part part)
        {
            Parts?.Add(part);
            return part;
        }

        /// <summary>
        /// Adds a product to the list of product in the test session if it does not already exist
        /// </summary>
        /// <param name="hidValue"></param>
        /// <param name="positionDescription"></param>
        /// <returns></returns>
        public Cpms.Part AddPart(string hidValue, string positionDescription)
        {
            // The resulting HID's ArticleNumber becomes the position description when none is
            // given.
            var hid = Cpms.HID.Parse(hidValue, false);
            var part = new Cpms.Part
            {
                HID = hid,
            };
            part.State.Add("positionDescription", string.IsNullOrWhiteSpace(positionDescription) ? hid.ArticleNumber : positionDescription);
            return AddPart(part);
        }

        /// <summary>
        /// Adds a product to the list of product in the test session if it does not already exist
        /// </summary>
        /// <param name="hid"></param>
        /// <param name="positionDescription"></param>
        /// <returns></returns>
        public Cpms.Part AddPart(Cpms.HID? hid, string positionDescription)
        {
            var part = new Cpms.Part
            {
                HID = hid,
            };
            part.State.Add("positionDescription", string.IsNullOrWhiteSpace(positionDescription) ? hid.ArticleNumber : positionDescription);
            return AddPart(part);
        }

        /// <summary>
        /// Adds a product to the list of product in the test session if it does not already exist
        /// </summary>
        /// <param name="serialnumber"></param>
        /// <param name="pnc"></param>
        /// <param name="positionDescription"></param>
        /// <returns></returns>
        public Cpms.Part AddPart(string serialnumber, string pnc, string positionDescription)
        {
            var part = new Cpms.Part
            {
                Serialnumber = serialnumber,
                PNC = pnc
            };
            part.State.Add("positionDescription", string.IsNullOrWhiteSpace(positionDescription) ? pnc : positionDescription);

            return AddPart(part);
        }

        /// <summary>
        /// Removes a product from the list of product in the test session
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public Cpms.Part RemovePart(Cpms.Part part)
        {
            Parts?.Remove(part);
            return part;
        }

        /// <summary>
        /// Removes a product from the list of product in the test session
        /// </summary>
        /// <param name="hidValue"></param>
        /// <param name="positionDescription"></param>
        /// <returns></returns>
        public Cpms.Part RemovePart(string hidValue, string positionDescription)
        {
            var hid = Cpms.HID.Parse(hidValue, false);
            var part = new Cpms.Part
            {
                HID = hid
            };
            part.State.Add("positionDescription", string.IsNullOrWhiteSpace(positionDescription) ? hid.ArticleNumber : positionDescription);

            return RemovePart(part);

        }

        /// <summary>
        /// Removes a product from the list of product in the test session
        /// </summary>
        /// <param name="hid"></param>
        /// <param name="positionDescription"></param>
        /// <returns></returns>
        public Cpms.Part RemovePart(Cpms.HID? hid, string positionDescription)
        {
            var part = new Cpms.Part
            {
                HID = hid,
            };
            part.State.Add("positionDescription", string.IsNullOrWhiteSpace(positionDescription) ? hid.ArticleNumber : positionDescription);

            return RemovePart(part);
        }

        /// <summary>
        /// Removes a product from the list of product in the test session
        /// </summary>
        /// <param name="serialnumber"></param>
        /// <param name="pnc"></param>
        /// <param name="positionDescription"></param>
        /// <returns></returns>
        public Cpms.Part RemovePart(string serialnumber, string pnc, string positionDescription)
        {
            var part = new Cpms.Part
            {
                Serialnumber = serialnumber,
                PNC = pnc
            };
            part.State.Add("positionDescription", string.IsNullOrWhiteSpace(positionDescription) ? pnc : positionDescription);

            return RemovePart(part);
        }

        /// <summary>
        /// Adds products from an JSON array
        /// </summary>
        /// <param name="partsJson"></param>
        /// <returns>true if it did not throw an exception </returns>
        public bool AddJsonParts(string partsJson)
        {
            try
            {
                // The parts are added one by one, so a failure part-way returns false with the
                // earlier parts already added.
                foreach (JObject part in JsonConvert.DeserializeObject<JArray>(partsJson).Cast<JObject>())
                {
                    if (!part.TryGetValue("partCategory", out JToken? partCategory))
                    {
                        _logger.Error("Missing property \"partCategory\" in parts JSON");
                        return false;
                    }

                    // Add by HID or serial number
                    if (part.TryGetValue("hid", out JToken? hidValue))
                    {
                        // Add product by HID
                        _ = AddPart(hidValue.ToString(), partCategory.ToString());
                    }
                    else if (part.TryGetValue("serialNumber", out JToken? serialNumber) && part.TryGetValue("partNumber", out JToken? partNumber))
                    {
                        // Add product by serialnumber
                        _ = AddPart(serialNumber.ToString(), partNumber.ToString(), partCategory.ToString());
                    }
                    else
                    {
                        _logger.Error("Parts JSON didn't include either hid nor serial number and part number");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Failed adding JSON parts");
                _logger.Error(e);
                return false;
            }
        }

        #region Helper Functions

        protected static DateTime AssertDate(JToken item, string property)
        {
            if (item == null || item[property] == null)
                throw new InvalidCastException("The property " + property + " was missing.");

            if (item[property].Type == JTokenType.String)
                return DateTime.Parse(item[property].Value<string>());
            else if (item[property].Type == JTokenType.Date)
                return item[property].Value<DateTime>();
            else
                throw new InvalidCastException("Property '" + property + "' was not a date.");
        }

        protected static T AssertType<T>(JToken item, string property, JTokenType type, Func<JToken, T> cast = null)
        {
            // Missing, null and undefined properties all return default(T) instead of throwing;
            // only a present value of the wrong type throws.
            if (item == null || item[property] == null || item[property].Type == JTokenType.Null || item[property].Type == JTokenType.Undefined)
                return default(T);

            // Passing JTokenType.Undefined skips the type check, which lets "actual", "expected",
            // "min" and "max" hold any JSON value.
            if (type != JTokenType.Undefined && (item[property] == null || item[property].Type != type))
                throw new InvalidCastException($"Property '{property}' was not an '{type.ToString()}', was {item[property].Type}");

            if (cast == null)
                return item[property].ToObject<T>();
            else
                return cast(item[property]);
        }

        protected virtual JObject OnSerialize(JObject output)
        {
            foreach (var cb in _serializeCallbacks)
            {
                try
                {
                    output = cb(this, output);
                }
                catch (Exception ex)
                {
                    _logger.Error("An exception was thrown when calling a serializer from OnSerialize");
                    _logger.Error(ex);
                }
            }

            return output;
        }

        /// <summary>
        /// Gets the dependency resources of this test log.
        /// </summary>
        /// <returns></returns>
        protected virtual IReadOnlyDictionary<string, Dictionary<string, string>> GetResources()
        {
            return _resources;
        }

        /// <summary>
        /// Loads the dependency resources of this test log.
        /// </summary>
        /// <param name="resources">The resources.</param>
        /// <exception cref="ArgumentNullException"/>
        protected virtual void LoadResources(IReadOnlyDictionary<string, Dictionary<string, string>> resources)
        {
            _resources = resources;
        }

        #endregion

        #region Serialization

        private static List<TestCase> ParseTestCases(JToken item, string property)
        {
            if (item == null || item.Type != JTokenType.Object)
                throw new InvalidCastException("Could not cast object into JSON-object.");
            if (item[property] == null || item[property].Type != JTokenType.Array)
                throw new InvalidCastException("Property '" + property + "' was not an array.");

            var tests = new List<TestCase>();

            foreach (var tc in (JArray)item[property])
            {
                var testCase = new TestCase()
                {
                    Id = AssertType<string>(tc, "id", JTokenType.String),
                    Name = AssertType<string>(tc, "name", JTokenType.String),
                    Result = AssertType<string>(tc, "result", JTokenType.String),
                    Passed = AssertType<bool>(tc, "passed", JTokenType.Boolean),
                    Duration = AssertType<int>(tc, "duration", JTokenType.Integer),
                    Description = AssertStringArray(tc, "description"),
                    Asserts = AssertType(tc, "asserts", JTokenType.Array, token =>
                    {
                        var asserts = new List<TestAssert>();
                        var array = (JArray)token;

                        for (var i = 0; i < array.Count; i++)
                        {
                            var assert = array[i];
                            asserts.Add(new TestAssert
                            {
                                Id = AssertType<string>(assert, "id", JTokenType.String),
                                Actual = AssertType<JToken>(assert, "actual", JTokenType.Undefined),
                                Description = AssertType<string>(assert, "description", JTokenType.String),
                                Duration = AssertType<int>(assert, "duration", JTokenType.Integer),
                                Expected = AssertType<JToken>(assert, "expected", JTokenType.Undefined),
                                Index = AssertType<int>(assert, "index", JTokenType.Integer),
                                Module = AssertType<string>(assert, "module", JTokenType.String),
                                Name = AssertType<string>(assert, "name", JTokenType.String),
                                Operation = AssertType<string>(assert, "operation", JTokenType.String),
                                Passed = AssertType<bool>(assert, "passed", JTokenType.Boolean),
                                Type = AssertType<string>(assert, "type", JTokenType.String),
                                Min = AssertType<JToken>(assert, "min", JTokenType.Undefined),
                                Max = AssertType<JToken>(assert, "max", JTokenType.Undefined),
                            });
                        }
                        return asserts;
                    })
                };

                tests.Add(testCase);
            }

            return tests;
        }

        private static JToken ToJToken<T>(IReadOnlyList<T> source)
        {
            var array = new JArray();

            foreach (var item in source)
            {
                // Blank strings are left out of string lists, while values of other types are
                // always kept.
                if (typeof(T) != typeof(string) || !string.IsNullOrWhiteSpace(item?.ToString()))
                    array.Add(item);
            }

            return array;
        }

        private static JToken ToJToken(IReadOnlyDictionary<string, string> source)
        {
            var json = new JObject();

            foreach (var prop in source)
            {
                json.Add(prop.Key, prop.Value);
            }

            return json;
        }

        private static Dictionary<string, string> AssertStringDictionary(JToken item, string property)
        {
            if (item == null || item.Type != JTokenType.Object)
                throw new InvalidCastException("Could not cast object into JSON-object.");
            // A missing or null property yields an empty dictionary; a key repeated in the JSON
            // object cannot occur because JObject keeps property names unique.
            if (item[property] == null || item[property].Type == JTokenType.Undefined || item[property].Type == JTokenType.Null) return new Dictionary<string, string>();
            if (item[property].Type != JTokenType.Object)
                throw new InvalidCastException("Property '" + property + "' was not an object.");

            var dict = new Dictionary<string, string>();

            foreach (var entry in (JObject)item[property])
            {
                dict.Add(entry.Key, entry.Value.ToString());
            }

            return dict;
        }

        private static List<string> AssertStringArray(JToken item, string property)
        {
            if (item == null || item.Type != JTokenType.Object)
                throw new InvalidCastException("Could not cast object into JSON-object.");

            if (item[property] == null || item[property].Type == JTokenType.Undefined || item[property].Type == JTokenType.Null) return new List<string>();
            if (item[property].Type != JTokenType.Array)
                throw new InvalidCastException("Property '" + property + "' was not an array.");

            var strings = new List<string>();
            foreach (var desc in (JArray)item[property])
            {
                strings.Add(desc.ToString());
            }

            return strings;
        }

        private JToken SerializeTestCases()
        {
            var testcases = new JArray();

            foreach (var testcase in Tests)
            {
                var testcasejson = new JObject
                {
                    { "id", testcase.Name.ToLower().Trim() },
                    { "name", testcase.Name },
                    { "description", ToJToken(testcase.Description) },
                    { "result", testcase.Result },
                    { "passed", (testcase.Result.ToLower() == "passed") },
                    { "duration", testcase.Duration }
                };

                var asserts = new JArray();
                for (var i = 0; i < testcase.Asserts.Count; i++)
                {
                    var assert = testcase.Asserts[i];
                    var assertjson = new JObject
                    {
                        { "id", assert.Id },
                        { "index", i },
                        { "name", assert.Name },
                        { "description", assert.Description },
                        { "type", assert.Type },
                        { "passed", assert.Passed },
                        { "module", assert.Module },
                        { "operation", assert.Operation },
                        { "actual", assert.Actual },
                        { "expected", assert.Expected },
                        { "duration", assert.Duration },
                        { "min", assert.Min },
                        { "max", assert.Max }
                    };

                    asserts.Add(assertjson);
                }

                testcasejson.Add("asserts", asserts);

                testcases.Add(testcasejson);
            }

            return testcases;
        }

        #endregion

    }
}
