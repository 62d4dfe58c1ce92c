/*
 * Converts device attribute data to and from JSON, and to an indented YAML-style text.
 * Serialization turns each RalretraAttribute into a GenericAttribute record holding family, name,
 * a parameter dictionary and optional list or group placement. It then nests those records into
 * family-keyed dictionaries that JsonConvert writes out. Deserialization reads parsed JSON family
 * by family into GenericAttribute records, then matches each record against a RalretraModel,
 * clones the model's attribute and assigns the values to the clone. ExceptionBehavior.Throw lets
 * failures propagate; any other value logs them and returns null or skips the failing part.
 */
using Dahomey.Cbor.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JalveLor.Robotics;
using JalveLor.Robotics.Cloud.Configuration;
using JalveLor.AlleZo.EmbeddedConfig;
using JalveLor.Interfaces;
using JalveLor.RalretraParser;

namespace JalveLor.Format
{
    /// <summary>
    /// All members are static and the only shared state is the logger, so the methods can be called
    /// in any order and from any caller without setup.
    /// </summary>
    public static class RalretraFormatter
    {
        /// <summary>
        /// Written to by the non-throwing paths, where a failure otherwise only shows up as a null
        /// result or a missing attribute.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        #region Public methods for conversion to JSON

        /// <summary>
        /// The result has ResponseResult and Parameters, plus Error for a failed element with a
        /// non-empty error text, as built by CreateJsonLikeResponse.
        /// </summary>
        public static string ConvertElementToJson(RalretraElement response, Formatting formatting = Formatting.Indented)
        {
            var objectToConvert = CreateJsonLikeResponse(response);

            var json = JsonConvert.SerializeObject(objectToConvert, formatting);

            return json;
        }

        /// <summary>
        /// args.Element must be non-null. args.Node is read only when the result is Ok, so a failed
        /// event never touches it.
        /// </summary>
        public static string ConvertEventToJson(ProtocolEventArgs args, Formatting formatting = Formatting.Indented)
        {
            var objectToConvert = CreateJsonLikeResponse(args.Element);

            if (args.Element.ResponseResult == ResponseResult.Ok)
            {
                // nameof gives the plain member name, so the key is "Family", in line with the
                // PascalCase keys of CreateJsonLikeResponse. "Event" carries the element's Command
                // and "Node" carries the node's name.
                objectToConvert.Add(nameof(args.Element.Family), args.Element.Family);
                objectToConvert.Add("Event", args.Element.Command);
                objectToConvert.Add("Node", args.Node.Name);
            }

            var json = JsonConvert.SerializeObject(objectToConvert, formatting);

            return json;
        }

        /// <summary>
        /// ToArray enumerates the source once. Each attribute is then turned into a
        /// GenericAttribute with the resolved format before the GenericAttribute overload groups
        /// and writes them.
        /// </summary>
        public static string Serialize(
            this IEnumerable<RalretraAttribute> ralretraAttributes,
            Formatting formatting = Formatting.Indented, AttributeJsonFormat jsonFormat = AttributeJsonFormat.Default)
        {
            // Resolving Default here means that every later format comparison, such as the V2
            // check in ConvertToJsonLikeObject, is made against a concrete format and not against
            // Default.
            jsonFormat = jsonFormat.SimplifyFromDefault();
            return Serialize(ralretraAttributes.ToArray().Select(a => ConvertToGenericAttribute(a, jsonFormat)),
                formatting, jsonFormat);
        }

        /// <summary>
        /// The records are grouped into family, attribute and parameter levels by
        /// ConvertToJsonLikeObject, and the resulting tree is written by JsonConvert with the
        /// requested formatting.
        /// </summary>
        public static string Serialize(IEnumerable<GenericAttribute> genericAttributes,
            Formatting formatting = Formatting.Indented, AttributeJsonFormat jsonFormat = AttributeJsonFormat.Default)
        {
            jsonFormat = jsonFormat.SimplifyFromDefault();
            var objectToConvert = ConvertToJsonLikeObject(genericAttributes, jsonFormat);

            var json = JsonConvert.SerializeObject(objectToConvert, formatting);

            return json;
        }
        /// <summary>
        /// Writes one object for a collector output item. It has a "timestamp", then any custom
        /// properties, then one entry per node name holding that node's attributes grouped by
        /// family. Unlike the other Serialize overloads, the default formatting here is None, which
        /// gives compact single-line output.
        /// </summary>
        public static string Serialize(DataCollectorOutputItem dataCollectorOutputItem,
            Formatting formatting = Formatting.None,
            AttributeJsonFormat jsonFormat = AttributeJsonFormat.Default, IDictionary<string, object> customProperties = null)
        {
            jsonFormat = jsonFormat.SimplifyFromDefault();
            var jsonLikeObject = new JsonLikeObject();
            // The "u" pattern writes the universal sortable layout yyyy-MM-dd HH:mm:ssZ.
            jsonLikeObject["timestamp"] = dataCollectorOutputItem.Timestamp.ToString("u");
            if (customProperties != null)
            {
                // Custom properties are added in the dictionary's enumeration order, between the
                // timestamp and the node entries.
                foreach (var kp in customProperties)
                {
                    jsonLikeObject.Add(kp.Key, kp.Value);
                }
            }
            foreach (var node in dataCollectorOutputItem.Nodes)
            {
                // Each node attribute is rebuilt from only its family, name and converted values,
                // and no ListInfo is assigned here. The values are turned into plain parameter
                // objects through GetJsonParametersObject.
                var jsonLikeAttributeArray = ConvertToJsonLikeObject(node.Attributes.Select(a =>
                    new GenericAttribute(
                        a.Family,
                        a.Name,
                        GetJsonParametersObject(a.Values))),
                    jsonFormat);
                jsonLikeObject[node.Name] = jsonLikeAttributeArray;
            }
            var json = JsonConvert.SerializeObject(jsonLikeObject, formatting);

            return json;
        }

        #endregion
        #region Public methods for conversion to generic objects

        /// <returns>Can not contain null-elements</returns>
        public static List<RalretraAttribute> DeserializeAttributes(string jsonString, RalretraModel ralretraModel, bool throwException = true)
        {
            // Maps the flag onto ExceptionBehavior: true means Throw, and false means Ignore,
            // which logs problems and returns null or drops the offending attributes.
            return DeserializeAttributes(jsonString, ralretraModel,
                throwException ? ExceptionBehavior.Throw : ExceptionBehavior.Ignore);
        }

        /// <returns>Can not contain null-elements</returns>
        public static List<RalretraAttribute> DeserializeAttributes(JObject jsonObject, RalretraModel ralretraModel,
            bool throwException = true)
        {
            // Same flag-to-behavior mapping as the string overload, for callers that already hold
            // a parsed JObject.
            return DeserializeAttributes(jsonObject, ralretraModel,
                throwException ? ExceptionBehavior.Throw : ExceptionBehavior.Ignore);
        }

        /// <returns>Can not contain null-elements</returns>
        public static List<RalretraAttribute> DeserializeAttributes(string jsonString, RalretraModel ralretraModel,
            ExceptionBehavior exceptionBehavior)
        {
            JObject jsonObject;
            // Because of the when filter, a parse error under Throw is never caught here, so the
            // caller receives the original JSON.NET exception unwrapped.
            try
            {
                // JObject.Parse rejects malformed text and also a root that is not an object, such
                // as an array. Outside Throw the method then returns null, so the list itself can
                // be null even though it never holds null elements.
                jsonObject = JObject.Parse(jsonString);
            }
            catch (Exception e) when (exceptionBehavior != ExceptionBehavior.Throw)
            {
                _logger.Error(e, "Failed to deserialize attributes");
                return null;
            }
            return DeserializeAttributes(jsonObject, ralretraModel, exceptionBehavior);
        }

        /// <returns>Can not contain null-elements</returns>
        public static List<RalretraAttribute> DeserializeAttributes(JObject jsonObject, RalretraModel ralretraModel,
            ExceptionBehavior exceptionBehavior)
        {
            // Errors that lower helpers raise regardless of exceptionBehavior are also caught
            // here; outside Throw they turn the whole result into null instead of skipping one
            // attribute. Examples are a list unknown to the model in FindListTypeForList, a float
            // or null parameter value, or a non-object root.
            try
            {
                // This only logs. An empty model still proceeds, and every attribute then fails
                // lookup in ConvertToRalretraAttributes.
                if (!ralretraModel.Attributes.Any())
                {
                    _logger.Error("RalretraModel " + ralretraModel.Version +
                                  " contained no attributes, deserialization will not work");
                }

                // Two passes. The first turns the JSON tree into GenericAttribute records, and
                // there the model only steers whether an object is read as a list. The second
                // looks up each record in the model and assigns its values to a clone.
                return ConvertToRalretraAttributes(
                    ConvertJTokenToGenericAttributes(jsonObject, ralretraModel, exceptionBehavior),
                    ralretraModel,
                    exceptionBehavior);
            }
            catch (Exception e)
            {
                if (exceptionBehavior == ExceptionBehavior.Throw)
                {
                    throw;
                }
                _logger.Error(e, "Failed to deserialize attributes");
                return null;
            }
        }

        /// <summary>
        /// Picks the result type from the shape of the first node only. A "commands" key yields an
        /// embedded configuration. An "attributes" array yields a device configuration. An
        /// "attributes" object yields a GenericConfig built by hand below. In the first two cases,
        /// a top-level "fileType" equal to the data collector variant's FileType selects that
        /// variant.
        /// </summary>
        public static JalveLorConfig DeserializeConfig(string jsonData,
            ExceptionBehavior exceptionBehavior = ExceptionBehavior.Throw)
        {
            try
            {
                // Parse errors, and every RalretraFormatterException raised below, reach the catch
                // at the end, which rethrows under Throw and otherwise logs and returns null.
                var jsonObject = JObject.Parse(jsonData);
                if (!jsonObject.TryGetValue(GetJsonPropertyName(nameof(GenericConfig.Nodes)), out var nodesToken))
                    throw new RalretraFormatterException(
                        $"JSON did not contain top-level property \"{GetJsonPropertyName(nameof(GenericConfig.Nodes))}\"");
                if (nodesToken is not JArray nodeArray)
                    throw new RalretraFormatterException(
                        $"JSON property \"{GetJsonPropertyName(nameof(GenericConfig.Nodes))}\" was not an array");
                if (!nodeArray.Any())
                    throw new RalretraFormatterException(
                        $"JSON property \"{GetJsonPropertyName(nameof(GenericConfig.Nodes))}\" was empty");
                // The cast throws InvalidCastException when the first array element is not an
                // object; the catch below treats it like any other failure.
                var firstNode = (JObject)nodeArray.First();
                // All keys are camelCase, because GetJsonPropertyName lowercases only the first
                // character; "Commands" is therefore looked up as "commands".
                if (firstNode.ContainsKey(GetJsonPropertyName("Commands")))
                {
                    if (jsonObject.TryGetValue(GetJsonPropertyName(nameof(DataCollectorEmbeddedConfiguration.FileType)), out var fileTypeToken))
                    {
                        // A missing "fileType", or one that differs from the data collector value,
                        // falls through to the plain EmbeddedConfiguration.
                        if (fileTypeToken.Value<string>() ==
                            DataCollectorEmbeddedConfiguration.FileType)
                        {
                            return jsonObject
                                .ToObject<DataCollectorEmbeddedConfiguration>();
                        }
                    }
                    return jsonObject
                        .ToObject<EmbeddedConfiguration>();
                }

                if (!firstNode.TryGetValue(GetJsonPropertyName(nameof(GenericNode.Attributes)), out var firstNodeAttributes))
                    throw new RalretraFormatterException(
                        $"The first node did not contain property \"{GetJsonPropertyName(nameof(GenericNode.Attributes))}\" nor \"{GetJsonPropertyName("Commands")}\"");

                // An array under "attributes" marks the device configuration layout, which
                // ToObject maps directly. An object there is the family-keyed layout handled
                // manually after this block.
                if (firstNodeAttributes is JArray)
                {
                    if (jsonObject.TryGetValue(GetJsonPropertyName(nameof(DataCollectorDeviceConfiguration.FileType)), out var fileTypeToken))
                    {
                        // As in the embedded branch, only an exact match on the data collector
                        // FileType picks the data collector subtype; anything else gives
                        // DeviceConfiguration.
                        if (fileTypeToken.Value<string>() ==
                            DataCollectorDeviceConfiguration.FileType)
                        {
                            return jsonObject
                                .ToObject<DataCollectorDeviceConfiguration>();
                        }
                    }
                    return jsonObject
                        .ToObject<DeviceConfiguration>();
                }

                // The indexer returns null for a missing key, so a missing header field fails at
                // ToObject with a NullReferenceException. That exception is handled by the catch
                // like the explicit checks.
                var genericConfiguration = new GenericConfig
                {
                    DeviceGroup = jsonObject[GetJsonPropertyName(nameof(GenericConfig.DeviceGroup))].ToObject<int>(),
                    DeviceType = jsonObject[GetJsonPropertyName(nameof(GenericConfig.DeviceType))].ToObject<int>(),
                    DeviceVariant =
                        jsonObject[GetJsonPropertyName(nameof(GenericConfig.DeviceVariant))].ToObject<int>(),
                    Version = jsonObject[GetJsonPropertyName(nameof(GenericConfig.Version))].ToObject<string>(),
                    ArticleNumber = jsonObject[GetJsonPropertyName(nameof(GenericConfig.ArticleNumber))].ToObject<string>()
                };

                var nodes = new List<GenericNode>();
                // Every node of the array is read here, not only the first. Cast<JObject> throws
                // when an element is not an object.
                foreach (var node in nodeArray.Cast<JObject>())
                {
                    var nodeName = node[GetJsonPropertyName(nameof(GenericNode.Name))].ToObject<string>();
                    var nodeType = node[GetJsonPropertyName(nameof(GenericNode.Type))].ToObject<int>();
                    var swVer = node[GetJsonPropertyName(nameof(GenericNode.SwVersionString))].ToObject<string>();

                    JObject attributes;
                    // The assignment inside the condition runs only when the key exists. The check
                    // therefore fails both for a missing "attributes" and for one that holds an
                    // array or a value.
                    if (!node.TryGetValue(GetJsonPropertyName(nameof(GenericNode.Attributes)), out var tempToken) ||
                        (attributes = tempToken as JObject) == null)
                        throw new RalretraFormatterException(
                            $"Node \"{nodeName}\" either did not contain property \"{GetJsonPropertyName(nameof(GenericNode.Attributes))}\" or the property was not an object");

                    // No model is passed, so lists are recognized by shape alone, and
                    // FindListTypeForList reports ListType.Array for every one of them.
                    var genericAttributes = ConvertJTokenToGenericAttributes(attributes, null, exceptionBehavior);
                    nodes.Add(new GenericNode(nodeName, nodeType, swVer, genericAttributes));
                }

                // Nodes keep the order of the JSON array.
                genericConfiguration.Nodes = nodes;
                return genericConfiguration;
            }
            catch (Exception e)
            {
                if (exceptionBehavior == ExceptionBehavior.Throw)
                {
                    throw;
                }
                _logger.Error(e, "Failed to deserialize configuration");
                return null;
            }
        }

        /// <summary>
        /// Writes the header fields, then a "nodes" array. The keys match those that
        /// DeserializeConfig reads on its hand-built GenericConfig path: version, deviceGroup,
        /// deviceType, deviceVariant, articleNumber, and per node swVersionString, type, name and
        /// attributes.
        /// </summary>
        public static string SerializeConfig(GenericConfig genericConfig,
            Formatting formatting = Formatting.Indented, AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.Default)
        {
            // The resolved format governs how each node's attributes are grouped, in particular
            // whether lists become JSON arrays under V2.
            attributeJsonFormat = attributeJsonFormat.SimplifyFromDefault();
            var rootJsonLikeObject = new Dictionary<string, object>()
            {
                {GetJsonPropertyName(nameof(GenericConfig.Version)), genericConfig.Version},
                {GetJsonPropertyName(nameof(GenericConfig.DeviceGroup)), genericConfig.DeviceGroup},
                {GetJsonPropertyName(nameof(GenericConfig.DeviceType)), genericConfig.DeviceType},
                {GetJsonPropertyName(nameof(GenericConfig.DeviceVariant)), genericConfig.DeviceVariant},
                {GetJsonPropertyName(nameof(GenericConfig.ArticleNumber)), genericConfig.ArticleNumber},
            };

            // Each node becomes its own dictionary through the GenericNode overload of
            // ConvertToJsonLikeObject, and node order is kept.
            var nodes = genericConfig.Nodes.Select(genericConfigNode =>
                    ConvertToJsonLikeObject(genericConfigNode, attributeJsonFormat))
                .Cast<object>().ToList();
            rootJsonLikeObject.Add(GetJsonPropertyName(nameof(GenericConfig.Nodes)), nodes);
            return JsonConvert.SerializeObject(rootJsonLikeObject, formatting);
        }

        #endregion
        #region Public methods for enhanced conversion
        /// <summary>
        /// Converts a List of RalretraAttributes to a readable yaml-format string.
        /// </summary>
        /// <param name="ralretraAttributes">LIst of RalretraAttributes</param>
        /// <param name="attributeJsonFormat">Attributes JSON-format</param>
        /// <returns>Lightly nested yaml formatted string</returns>
        public static string ConvertToYaml(IEnumerable<RalretraAttribute> ralretraAttributes,
            AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.Default)
        {
            // Each attribute goes through ConvertToGenericAttribute with that method's default
            // format. The format argument only matters there for nested children. The requested
            // format is applied to the grouping step that follows.
            attributeJsonFormat = attributeJsonFormat.SimplifyFromDefault();
            var jsonLikeObject =
                ConvertToJsonLikeObject(
                    ralretraAttributes.Select(a => ConvertToGenericAttribute(a)),
                    attributeJsonFormat);
            // The grouped dictionary tree is written into this builder by AddAsYaml.
            var yamlBuilder = new StringBuilder();
            yamlBuilder.AddAsYaml(jsonLikeObject, 0);
            return yamlBuilder.ToString();
        }

        #endregion
        #region Public helper methods

        /// <summary>
        /// Chooses the value written to JSON in priority order: the enum key for enum types, a bool
        /// for Bool, an integer when the descriptive text converts to the integer type, and
        /// otherwise the descriptive text itself. Enum is tested first, so enum values are written
        /// by key even if their type could convert to an integer.
        /// </summary>
        public static object DefaultConvertRalretraArgumentToDynamic(RalretraArgument arg)
        {
            if (arg.Type.IsEnum)
            {
                return arg.EnumKeyValue;
            }

            if (arg.Type.SimpleType == RalretraSimpleType.Bool)
            {
                return arg.ValueAsBool;
            }

            // When TryConvertToIntegerType fails, the value keeps its descriptive string form in
            // the output.
            if (arg.Type.TryConvertToIntegerType(arg.DescriptiveValue, out var dynamicValue))
            {
                return dynamicValue;
            }

            // fallback to string value
            return arg.DescriptiveValue;
        }

        /// <summary>
        /// Filters the serialized attributes using the given <paramref name="inputFilter"/>.
        /// </summary>
        /// <param name="inputAttributesJson">The serialized attributes json which are to be filtered.</param>
        /// <param name="inputFilter">A comma separeted string containing the attribute filters.</param>
        /// <returns>
        /// Returns a filtered version of the given <paramref name="inputAttributesJson"/> as a json string.
        /// If the <paramref name="inputFilter"/> is empty, the complete <paramref name="inputAttributesJson"/> string is returned.
        /// If the <paramref name="inputFilter"/> contained a wildcard (*), the complete <paramref name="inputAttributesJson"/> string is returned.
        /// </returns>
        /// <exception cref="RalretraFormatterException">If the <paramref name="inputAttributesJson"/> could not be interpreted as a valid Attribute json or the values of <paramref name="inputAttributesJson"/> and <paramref name="inputFilter"/> is wrong.</exception>
        public static string FilterSerializedAttributes(string inputAttributesJson, string inputFilter, Formatting formatting = Formatting.Indented,
            ExceptionBehavior exceptionBehavior = ExceptionBehavior.Throw)
        {
            // An empty filter returns the input without parsing it, so the input is not validated
            // on this path.
            if (string.IsNullOrEmpty(inputFilter))
            {
                return inputAttributesJson;
            }

            //Format the input filter into a usable array
            var filters = inputFilter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s =>
                {
                    var filterTrimmed = s.Trim();
                    if (filterTrimmed.EndsWith("/"))
                    {
                        return filterTrimmed.Substring(0, filterTrimmed.Length - 1);
                    }

                    if (filterTrimmed.EndsWith("/*"))
                    {
                        return filterTrimmed.Substring(0, filterTrimmed.Length - 2);
                    }

                    return filterTrimmed;
                })
                .ToArray();

            //Return the complete attribute string, if a wildcard is included in the filter
            if (filters.Contains("*"))
            {
                return inputAttributesJson;
            }
            //Format the attribute json into a generic attribute format
            var inputAttributes = ConvertJTokenToGenericAttributes(JObject.Parse(inputAttributesJson), null, exceptionBehavior);

            var outputAttributes = new List<GenericAttribute>();

            //Go through the list of attributes and filter out the ones that should be in the output attribute list
            foreach (var attribute in inputAttributes)
            {
                string attributeName;
                // With list items addressed by list name and index, a filter such as "Net/Ports/0"
                // keeps every attribute of index 0 and none of the other indexes.
                if (attribute.IsPartOfList)
                {
                    attributeName =
                        $"{attribute.Family}/{attribute.ListInfo.ListName}/{attribute.ListInfo.IndexValue}/{attribute.Name}"; //Lists
                }
                else
                {
                    attributeName = $"{attribute.Family}/{attribute.Name}"; //Normal attributes
                }
                // This matches the whole name or a prefix ending at a segment boundary. Filter
                // "Fam/Att" does not match "Fam/Attr2". List items match on "Family/List/Index/Name", e.g.
                // "Net/Ports/0/Speed".
                if (filters.Any(f => attributeName == f || attributeName.StartsWith(f + "/")))
                {
                    outputAttributes.Add(attribute);
                }
            }

            //Convert the list of GenericAttributes back into a json
            return Serialize(outputAttributes, formatting);
        }
        #endregion
        #region Public internal data collector serialization logic, used to generate file for other programs.

        /// <summary>
        /// Unpacks the model's header data and recordings and writes them together as one JSON
        /// document.
        /// </summary>
        internal static string SerializeDynamicDataCollectorModel(DynamicDataCollectorOutputModel dataCollectorModel, Formatting formatting, AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.Default)
        {
            attributeJsonFormat = attributeJsonFormat.SimplifyFromDefault();
            return SerializeDynamicDataCollectorModel(dataCollectorModel.DynamicData, dataCollectorModel.DynamicRecordings, formatting, attributeJsonFormat);
        }

        /// <summary>
        /// The CBOR header is converted through its ToString text, which JObject.Parse must accept
        /// as a JSON object. The recordings array is then set under "recordings", replacing any key
        /// of that name in the header.
        /// </summary>
        internal static string SerializeDynamicDataCollectorModel(CborObject dynamicData, IEnumerable<DynamicRecording> dynamicRecordings, Formatting formatting, AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.Default)
        {
            attributeJsonFormat = attributeJsonFormat.SimplifyFromDefault();
            // Every recording below is attached to this parsed copy of the header.
            var jObject = JObject.Parse(dynamicData.ToString());

            var recordings = new List<object>();
            foreach (var recording in dynamicRecordings)
            {
                recordings.Add(SerializeDynamicRecordingToJObject(recording, attributeJsonFormat));
            }

            // Recordings appear in the order the enumerable yields them.
            jObject["recordings"] = JArray.FromObject(recordings);
            return JsonConvert.SerializeObject(jObject, formatting);
        }

        /// <summary>
        /// Starts from the recording's own CBOR fields and sets "rsp" to its responses. Each
        /// response keeps its CBOR fields and gets its attributes, grouped by family, under "a".
        /// </summary>
        internal static JObject SerializeDynamicRecordingToJObject(DynamicRecording recording, AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.Default)
        {
            attributeJsonFormat = attributeJsonFormat.SimplifyFromDefault();
            var jObj = JObject.Parse(recording.UnderlyingCborObject.ToString());
            var responses = new List<object>();
            foreach (var response in recording.Responses)
            {
                var genericAttributes = response.RalretraAttributes.Select(a =>
                    ConvertToGenericAttribute(a,
                        attributeJsonFormat));

                var jsonLikeObject =
                    ConvertToJsonLikeObject(genericAttributes, attributeJsonFormat);
                var jsonObj = JObject.Parse(response.UnderlyingCborObject.ToString());
                // JObject.FromObject turns the dictionary tree into JTokens so it can be stored
                // inside the response's JObject. Any existing "a" key is replaced.
                jsonObj["a"] = JObject.FromObject(jsonLikeObject);

                responses.Add(jsonObj);
            }

            jObj["rsp"] = JArray.FromObject(responses);
            return jObj;
        }

        /// <summary>
        /// Merges models that share a HeaderHash into one document each. A group uses the header
        /// data of its first model and the recordings of all its models in input order, and
        /// documents come out in order of each hash's first appearance.
        /// </summary>
        internal static IEnumerable<string> SerializeDynamicDataCollectorModels(IEnumerable<DynamicDataCollectorOutputModel> models, Formatting formatting = Formatting.None, AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.Default)
        {
            attributeJsonFormat = attributeJsonFormat.SimplifyFromDefault();
            var grouped = models.GroupBy(m => m.HeaderHash);
            var jsonModels = new List<string>();
            foreach (var group in grouped)
            {
                var recordings = new List<DynamicRecording>();
                foreach (var model in group)
                {
                    recordings.AddRange(model.DynamicRecordings);
                }

                jsonModels.Add(SerializeDynamicDataCollectorModel(group.First().DynamicData, recordings, formatting, attributeJsonFormat));
            }

            return jsonModels;
        }
        #endregion
        #region Private methods for conversion to RalretraAttributes

        /// <summary>
        /// Expects an object of families, each mapping attribute names to values. An array value is
        /// the V2 list form. An object whose first property is itself an object is a list, or
        /// nested raw data when the model says the name is no list. An object whose first property
        /// is a scalar is a plain attribute. For example, {"Net":{"Speed":{"value":10}}} yields
        /// Net/Speed with parameter value set to 10.
        /// </summary>
        private static IEnumerable<GenericAttribute> ConvertJTokenToGenericAttributes(JToken attributesJson,
            RalretraModel ralretraModel, ExceptionBehavior exceptionBehavior)
        {
            var genericAttributes = new List<GenericAttribute>();

            // Cast<JProperty> throws when the root is an array. A family whose value is a scalar
            // has no children and is passed over without any message.
            foreach (var familyProperty in attributesJson.Children().Cast<JProperty>())
            {
                var familyName = familyProperty.Name;
                foreach (var attributeOrList in familyProperty.Value.Children().Cast<JProperty>().ToArray())
                {
                    if (attributeOrList.Value is JArray jArrayList)
                    {
                        var listAttributes =
                            CreateListAttributesFromJArray(familyName, attributeOrList, ralretraModel, exceptionBehavior);
                        genericAttributes.AddRange(listAttributes);
                        continue;
                    }

                    var parameters = attributeOrList.Value.Children().Cast<JProperty>().ToArray();

                    // A scalar value such as "Speed": 5 or an empty object gives no parameters, so
                    // its form can't be decided; it is rejected under Throw and otherwise only
                    // warned about and skipped.
                    if (parameters.Length == 0)
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw new RalretraFormatterException("Found no data under: " + familyName + "/" + attributeOrList.Name);
                        }
                        _logger.Warn("Found no data under: " + familyName + "/" + attributeOrList.Name);
                        continue;
                    }
                    // Only the first parameter's type decides the form, and later parameters are
                    // not checked here. A float, null or array as the first value reaches the
                    // unconditional throw below.
                    var firstParameterType = parameters.First().Value.Type;
                    if (firstParameterType == JTokenType.Object)
                    {
                        // Without a model, every object-of-objects is taken as a list. With a
                        // model, IsAttributeList decides between a list and nested raw data.
                        if (ralretraModel == null || IsAttributeList(ralretraModel, familyName, attributeOrList.Name))
                        {
                            var listAttribute = CreateListAttributes(familyName, attributeOrList, ralretraModel, exceptionBehavior);

                            genericAttributes.AddRange(listAttribute);
                        }
                        else
                        {
                            var nestedObject = CreateNestedAttribute(familyName, attributeOrList, ralretraModel, exceptionBehavior);
                            genericAttributes.Add(nestedObject);
                        }
                    }
                    else if (firstParameterType == JTokenType.Integer || firstParameterType == JTokenType.String ||
                             firstParameterType == JTokenType.Boolean)
                    {
                        var genericAttribute = CreateNormalAttribute(attributeOrList, familyName);
                        genericAttributes.Add(genericAttribute);
                    }
                    else
                    {
                        // This throws whatever exceptionBehavior is. DeserializeAttributes and
                        // DeserializeConfig catch it and return null outside Throw, while
                        // FilterSerializedAttributes lets it propagate.
                        throw new RalretraFormatterException($"Invalid nested child type under {familyName}/{attributeOrList.Name}");
                    }
                }
            }
            return genericAttributes;
        }

        /// <summary>
        /// Descends into the first property of the attribute only and reads that property's value
        /// as another family-keyed attribute tree. Any further properties are ignored.
        /// </summary>
        private static GenericNestedObjectAttribute CreateNestedAttribute(string familyName,
            JProperty attributeOrList, RalretraModel ralretraModel, ExceptionBehavior exceptionBehavior)
        {
            //Json format for raw:
            //"obj": {
            //    "data": {
            //        "data": "AABA/g=="
            //    }
            //}
            var parameters =
                attributeOrList.Value.Children().Cast<JProperty>().ToArray().First(); //data
            var attributeListAttributes = ConvertJTokenToGenericAttributes(parameters.Value, ralretraModel, exceptionBehavior);

            return new GenericNestedObjectAttribute(familyName, attributeOrList.Name, attributeListAttributes);
        }

        /// <summary>
        /// Reads the object form of a list, where each property name is an index and each value
        /// maps attribute names to parameters. Example: "Ports": {"0": {"Speed": {"value": 10}}}
        /// under family Net yields Net/Speed in list Ports at index "0". The list type is looked up
        /// again for each index.
        /// </summary>
        private static IEnumerable<GenericAttribute> CreateListAttributes(string familyName, JProperty attributeOrList, RalretraModel ralretraModel, ExceptionBehavior exceptionBehavior)
        {
            var listIndexValues = attributeOrList.Value.Children().Cast<JProperty>().ToArray();
            var attributes = new List<GenericAttribute>();
            foreach (var attributeList in listIndexValues)
            {
                // One GenericListInfo is created per index and shared by every attribute of that
                // index.
                var listInfo = new GenericListInfo(attributeOrList.Name, attributeList.Name,
                    FindListTypeForList(ralretraModel, familyName, attributeOrList.Name));
                var attributesForListItem = CreateAttributesForListItem(familyName, attributeList.Value.Children().Cast<JProperty>(), ralretraModel, listInfo, exceptionBehavior);

                attributes.AddRange(attributesForListItem);
            }

            return attributes;
        }

        /// <summary>
        /// Builds one record per attribute of a single list item and attaches the given listInfo to
        /// each. An entry that TryIsRaw accepts becomes a nested attribute whose children are read
        /// recursively. Any other entry becomes a plain attribute whose parameters are its property
        /// values.
        /// </summary>
        private static List<GenericAttribute> CreateAttributesForListItem(string familyName, IEnumerable<JProperty> attributes, RalretraModel ralretraModel, GenericListInfo listInfo, ExceptionBehavior exceptionBehavior)
        {
            var attributesList = new List<GenericAttribute>();
            foreach (var attributeParameter in attributes)
            {
                var parameters = attributeParameter.Value.Children().Cast<JProperty>().ToArray();

                GenericAttribute genericAttribute;
                if (TryIsRaw(parameters, out var parameter))
                {
                    var name = attributeParameter.Name;
                    var gAttributes = ConvertJTokenToGenericAttributes(parameter.Value, ralretraModel, exceptionBehavior);
                    genericAttribute = new GenericNestedObjectAttribute(
                        familyName, name, gAttributes);
                }
                else
                {
                    // Parameter values are converted with JSON.NET's ToObject<object> and are not
                    // interpreted further here; their meaning is settled later by SafeAssignValue.
                    var parameterDictionary = parameters.ToDictionary(prop => prop.Name, prop => prop.Value.ToObject<object>());
                    genericAttribute = new GenericAttribute(familyName, attributeParameter.Name, parameterDictionary);
                }

                genericAttribute.ListInfo = listInfo;
                attributesList.Add(genericAttribute);
            }

            return attributesList;
        }

        /// <summary>
        /// Reads the array form of a list, where each object element is one item. The index is
        /// taken from a "_key" property when present, and otherwise from the element's position
        /// among object elements, counted from 0. Example: [{"Speed":{...}},
        /// {"_key":"eth1","Speed":{...}}] gives indexes "0" and "eth1".
        /// </summary>
        private static IEnumerable<GenericAttribute> CreateListAttributesFromJArray(string familyName, JProperty attribute, RalretraModel ralretraModel, ExceptionBehavior exceptionBehavior)
        {
            // Callers pass only array-valued properties here; the check throws whatever
            // exceptionBehavior is.
            if (!(attribute.Value is JArray jArray))
            {
                throw new RalretraFormatterException($"Expected {attribute.Name} value to be of type JArray");
            }

            var attributesList = new List<GenericAttribute>();
            var incrementalIndex = -1;
            // OfType skips non-object elements without counting them, so such elements shift no
            // positional index.
            foreach (var jObject in jArray.OfType<JObject>())
            {
                incrementalIndex++;

                var index =
                    jObject.TryGetValue("_key", out var indexToken) ? indexToken.ToObject<string>() : incrementalIndex.ToString();

                // With a model, a list name the model lacks throws here on the first element. An
                // empty array never reaches the lookup.
                var listType = FindListTypeForList(ralretraModel, familyName, attribute.Name);

                var listInfo = new GenericListInfo(attribute.Name, index, listType);
                // "_key" holds the index, not an attribute, so it is removed before the remaining
                // properties are read as attributes.
                var parameters = ((JToken)jObject).Children().OfType<JProperty>().Where(p => p.Name != "_key").ToArray();
                attributesList.AddRange(CreateAttributesForListItem(familyName, parameters, ralretraModel, listInfo, exceptionBehavior));
            }

            return attributesList;
        }

        /// <summary>
        /// Without a model every list counts as ListType.Array. With a model, a missing list throws
        /// whatever exceptionBehavior is, and only AttributeLists is searched, not indexed
        /// attributes.
        /// </summary>
        private static ListType FindListTypeForList(RalretraModel ralretraModel, string family, string listName)
        {
            if (ralretraModel == null)
            {
                return ListType.Array;
            }
            var attributeList = ralretraModel.AttributeLists.FirstOrDefault(a => a.Family == family && a.Name == listName);

            if (attributeList == null)
            {
                throw new RalretraFormatterException($"Could not find list \"{listName}\" in Ralretra model: {ralretraModel.Version}");
            }

            return attributeList.GetListType();
        }

        #endregion
        #region Private methods for RalretraAttribute deserialization
        /// <summary>
        /// Each property of the attribute object becomes one parameter; for example,
        /// {"value":10,"unit":"ms"} gives two parameters.
        /// </summary>
        private static GenericAttribute CreateNormalAttribute(JProperty attributeOrList, string familyName)
        {
            // Does not support nested attributes/attribute-lists, those need to be done manually
            var paramObjects = attributeOrList.Value.Children().Cast<JProperty>().ToDictionary(
                prop => prop.Name, prop => prop.Value.ToObject<object>());
            return new GenericAttribute(familyName, attributeOrList.Name, paramObjects);
        }

        /// <summary>
        /// Accepts an entry with one or two properties where a property named "data" holds an
        /// object. Thus {"data":{...}} is raw, {"data":"x"} is not, and more than two properties
        /// always means a plain attribute. No properties at all also yields false.
        /// </summary>
        private static bool TryIsRaw(IReadOnlyCollection<JProperty> parameters, out JProperty nestedDataProperty)
        {
            if (parameters.Count > 2)
            {
                nestedDataProperty = null;
                return false;
            }
            nestedDataProperty = parameters.FirstOrDefault(p => p.Name == "data");
            return nestedDataProperty != null && nestedDataProperty.Value.Type == JTokenType.Object;
        }

        /// <summary>
        /// For each record, finds the model attribute with the same family and name and clones it.
        /// It checks the list name and sets the index, then assigns values by kind: nested raw, raw
        /// bytes or named parameters. Under Throw the first problem aborts. Otherwise the record is
        /// skipped, usually with a log entry, so the result can be shorter than the input.
        /// </summary>
        private static List<RalretraAttribute> ConvertToRalretraAttributes(IEnumerable<GenericAttribute> genericAttributes, RalretraModel ralretraModel, ExceptionBehavior exceptionBehavior)
        {
            var resultList = new List<RalretraAttribute>();

            foreach (var genericAttribute in genericAttributes)
            {
                // The lookup uses family and name only, and if several model attributes share them
                // the first one wins.
                var ralretraAttribute = ralretraModel.Attributes.FirstOrDefault(a => a.Family == genericAttribute.Family && a.Name == genericAttribute.Name);

                if (ralretraAttribute == null)
                {
                    if (exceptionBehavior == ExceptionBehavior.Throw)
                    {
                        throw new RalretraFormatterException($"Could not find attribute {genericAttribute.Family}/{genericAttribute.Name} in Ralretra-definition {ralretraModel.Version}");
                    }
                    _logger.Error($"Could not find attribute {genericAttribute.Family}/{genericAttribute.Name} in Ralretra-definition {ralretraModel.Version}");
                    continue;
                }

                // Model attributes are templates. Cloning keeps value assignment from mutating the
                // shared RalretraModel entry.
                ralretraAttribute = ralretraAttribute.CloneElement();
                if (genericAttribute.IsPartOfList)
                {
                    // An empty list name is skipped silently outside Throw, unlike the other skips
                    // here, which also log.
                    if (string.IsNullOrEmpty(genericAttribute.ListInfo.ListName))
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw new RalretraFormatterException("List name from GenericListAttribute can not be null or empty.");
                        }
                        continue;
                    }

                    // Attributes of a declared list are compared with that list's name. Other
                    // attributes are compared with their index parameter's type name, which is the
                    // name ConvertToGenericAttribute gives a group.
                    if (ralretraAttribute.List != null)
                    {
                        if (genericAttribute.ListInfo.ListName != ralretraAttribute.List.Name)
                        {
                            if (exceptionBehavior == ExceptionBehavior.Throw)
                            {
                                throw new RalretraFormatterException($"Found attribute ({genericAttribute.Family}/{genericAttribute.Name}) had the wrong list: expected {genericAttribute.ListInfo.ListName}, was {ralretraAttribute.List.Name}");
                            }
                            _logger.Error($"Found attribute ({genericAttribute.Family}/{genericAttribute.Name}) had the wrong list: expected {genericAttribute.ListInfo.ListName}, was {ralretraAttribute.List.Name}");
                            continue;
                        }
                    }
                    else if (ralretraAttribute.IndexParameter.Type.Name != genericAttribute.ListInfo.ListName)
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw new RalretraFormatterException($"Found attribute ({genericAttribute.Family}/{genericAttribute.Name}) had the wrong list: expected {genericAttribute.ListInfo.ListName}, was {ralretraAttribute.IndexParameter.Type.Name}");
                        }
                        _logger.Error($"Found attribute ({genericAttribute.Family}/{genericAttribute.Name}) had the wrong list: expected {genericAttribute.ListInfo.ListName}, was {ralretraAttribute.IndexParameter.Type.Name}");
                        continue;
                    }

                    // An empty index leaves the clone's index as it is. Otherwise the string
                    // index, such as "0" or an enum key, goes through SafeAssignValue, which may
                    // throw and end the whole call.
                    if (!string.IsNullOrEmpty(genericAttribute.ListInfo.IndexValue))
                    {
                        ralretraAttribute.IndexParameter.SafeAssignValue(genericAttribute.ListInfo.IndexValue);
                    }
                }

                // Children are resolved recursively against the same model, and children that fail
                // outside Throw are dropped while the nested attribute is still added. The clone,
                // with any index already assigned, is wrapped together with the children.
                if (genericAttribute is GenericNestedObjectAttribute nestedGenericAttribute)
                {
                    //NestedRalretraAttribute can only derive from RawRalretraAttribute or NestedRalretraAttribute, therefore if ralretraAttribute is not one it's an error state.
                    if (!(ralretraAttribute is RawRalretraAttribute rawRalretraAttribute))
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw new RalretraFormatterException($"JSON contained nested data for {ralretraAttribute.Family}/{ralretraAttribute.Name}, but the attribute was not Raw");
                        }
                        _logger.Error($"JSON contained nested data for {ralretraAttribute.Family}/{ralretraAttribute.Name}, but the attribute was not Raw");
                        continue;
                    }
                    var ralretraChildAttributes = ConvertToRalretraAttributes(nestedGenericAttribute.SubAttributes, ralretraModel, exceptionBehavior);

                    var nestedAttribute = new NestedRalretraAttribute(rawRalretraAttribute, ralretraChildAttributes);
                    resultList.Add(nestedAttribute);
                    continue;
                }

                //NestedRalretraAttribute derives from RawRalretraAttribute and could be handled by the inner for-loop as well, but currently no need for that
                if (ralretraAttribute is RawRalretraAttribute rawAttribute2)
                {
                    // A raw attribute takes exactly one string parameter. Its name is not checked,
                    // only the count and that the value is a string.
                    if (genericAttribute.Parameters.Count != 1)
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw new RalretraFormatterException($"Raw attribute {ralretraAttribute.Family}/{ralretraAttribute.Name} expected exactly one parameter, but found {genericAttribute.Parameters.Count}");
                        }
                        _logger.Error($"Raw attribute {ralretraAttribute.Family}/{ralretraAttribute.Name} expected exactly one parameter, but found {genericAttribute.Parameters.Count}");
                        continue;
                    }
                    var rawDataProperty = genericAttribute.Parameters.First().Value as string;
                    if (rawDataProperty == null)
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw new RalretraFormatterException($"Expected property 'data' under {ralretraAttribute.Family}/{ralretraAttribute.Name} to be a string");
                        }
                        _logger.Error($"Expected property 'data' under {ralretraAttribute.Family}/{ralretraAttribute.Name} to be a string");
                        continue;
                    }
                    // Hex is tried before base64, so a string valid in both encodings is read as
                    // hex. ConvertToGenericAttribute writes raw data as a hex string.
                    if (rawDataProperty.TryParseHexStringToBytes(out var hexBytes))
                    {
                        rawAttribute2.RawData = hexBytes;
                    }
                    else if (rawDataProperty.TryParseBase64StringToBytes(out var base64Bytes))
                    {
                        rawAttribute2.RawData = base64Bytes;
                    }
                    else
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw new RalretraFormatterException($"Property under {ralretraAttribute.Family}/{ralretraAttribute.Name} could not be parsed as hex or base64");
                        }
                        _logger.Error($"Property under {ralretraAttribute.Family}/{ralretraAttribute.Name} could not be parsed as hex or base64");
                        continue;
                    }
                    if (!string.IsNullOrEmpty(rawAttribute2.IndexParameter.ValueAsString)) //nested raw in list
                    {
                        rawAttribute2.IndexParameter.Name = "RawIndexParameter";
                    }
                    resultList.Add(rawAttribute2);
                    continue;
                }

                // JSON parameters are matched by name to the clone's parameters. Names the model
                // lacks are reported and skipped, and parameters absent from the JSON keep
                // whatever value the clone holds.
                foreach (var (paramName, paramValue) in genericAttribute.Parameters)
                {
                    if (!ralretraAttribute.Parameters.TryGetValue(paramName, out var ralretraArgument))
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw new RalretraFormatterException($"Could not find parameter {paramName}, under {genericAttribute.Family}/{genericAttribute.Name} in Ralretra-definition {ralretraModel.Version}");
                        }
                        _logger.Error($"Could not find parameter {paramName}, under {genericAttribute.Family}/{genericAttribute.Name} in Ralretra-definition {ralretraModel.Version}");
                        continue;
                    }

                    try
                    {
                        // For byte-array parameters a string is tried as hex, then as base64. If
                        // neither parses, the parameter is left unchanged and nothing is reported.
                        if (ralretraArgument.Type.SimpleType == RalretraSimpleType.ByteArray &&
                            paramValue is string stringValue)
                        {
                            if (stringValue.TryParseHexStringToBytes(out var byteArray))
                            {
                                ralretraArgument.SafeAssignValue(byteArray);
                            }
                            else if (stringValue.TryParseBase64StringToBytes(out var base64Array))
                            {
                                ralretraArgument.SafeAssignValue(base64Array);
                            }

                            continue;
                        }
                        // Any other value goes to SafeAssignValue. An exception from it either
                        // propagates under Throw or skips only this parameter, and the attribute
                        // is still added.
                        ralretraArgument.SafeAssignValue(paramValue);
                    }
                    catch (Exception e)
                    {
                        if (exceptionBehavior == ExceptionBehavior.Throw)
                        {
                            throw;
                        }
                        _logger.Error(e, $"Failed to assign value to parameter {paramName}, under {genericAttribute.Family}/{genericAttribute.Name} in Ralretra-definition {ralretraModel.Version}");
                        continue;
                    }
                }
                // The clone is added even when some of its parameters were skipped.
                resultList.Add(ralretraAttribute);
            }

            return resultList;
        }
        #endregion
        #region Private methods for RalretraAttribute serialization

        /// <summary>
        /// First builds the parameters according to the attribute kind, then chooses the shape.
        /// With no List and an empty ParamIndex it is a plain attribute. With a List it is a list
        /// item carrying the list's name and type. With an index but no List it is a group named
        /// after the index parameter's type.
        /// </summary>
        private static GenericAttribute ConvertToGenericAttribute(RalretraAttribute ralretraAttribute, AttributeJsonFormat attributeJsonFormat = AttributeJsonFormat.Default)
        {
            attributeJsonFormat = attributeJsonFormat.SimplifyFromDefault();
            Dictionary<string, object> parametersObject;
            if (ralretraAttribute is RawRalretraAttribute raw)
            {
                // ConvertToRalretraAttributes reads this string back by trying hex first, so raw
                // data written here round-trips through the hex branch.
                parametersObject = new Dictionary<string, object>()
                {
                    {"data", raw.RawData.ToHexString(0, "{0:X2} ")}
                };
            }
            else if (ralretraAttribute is NestedRalretraAttribute nest)
            {
                var nestedRawChildren =
                    nest.Children.Select(c => ConvertToGenericAttribute(c, attributeJsonFormat)).ToList();
                parametersObject = new Dictionary<string, object>()
                {
                    {"data", ConvertToJsonLikeObject(nestedRawChildren, attributeJsonFormat)}
                };
            }
            else
            {
                // Each model parameter is converted by DefaultConvertRalretraArgumentToDynamic and
                // keyed by its dictionary key.
                parametersObject = GetJsonParametersObject(ralretraAttribute.Parameters);
            }

            // ParamIndex is only tested for presence here; the written index always comes from
            // IndexParameter.
            if (ralretraAttribute.List == null && string.IsNullOrEmpty(ralretraAttribute.ParamIndex))
            {
                return new GenericAttribute(
                    ralretraAttribute.Family,
                    ralretraAttribute.Name,
                    parametersObject);
            }

            // Enum-typed indexes use the key form, matching how
            // DefaultConvertRalretraArgumentToDynamic writes enum values.
            var indexValue = ralretraAttribute.IndexParameter.Type.IsEnum
                ? ralretraAttribute.IndexParameter.EnumKeyValue
                : ralretraAttribute.IndexParameter.ValueAsString;
            if (ralretraAttribute.List != null)
            {
                return GenericAttribute.CreateListItemAttribute(
                    ralretraAttribute.Family,
                    ralretraAttribute.Name,
                    parametersObject,
                    ralretraAttribute.List.Name,
                    indexValue,
                    ralretraAttribute.List.GetListType()
                    );
            }

            // This is a group
            return new GenericGroupAttribute(
                ralretraAttribute.Family,
                ralretraAttribute.Name,
                parametersObject,
                ralretraAttribute.IndexParameter.Type.Name,
                indexValue
                );
        }

        /// <summary>
        /// Produces the per-node object for SerializeConfig with the keys swVersionString, type,
        /// name and attributes. The attributes are grouped by family in the given format.
        /// </summary>
        private static Dictionary<string, object> ConvertToJsonLikeObject(GenericNode genericConfigNode, AttributeJsonFormat attributeJsonFormat)
        {
            return new Dictionary<string, object>()
            {
                {GetJsonPropertyName(nameof(genericConfigNode.SwVersionString)), genericConfigNode.SwVersionString},
                {GetJsonPropertyName(nameof(genericConfigNode.Type)), genericConfigNode.Type},
                {GetJsonPropertyName(nameof(genericConfigNode.Name)), genericConfigNode.Name},
                {GetJsonPropertyName(nameof(genericConfigNode.Attributes)), ConvertToJsonLikeObject(genericConfigNode.Attributes, attributeJsonFormat)},
            };
        }

        /// <summary>
        /// Nests flat records as family, then attribute, then parameters, with two extra levels for
        /// lists (list name, then index) and for groups (group name, then index). Example in the
        /// object form: Net/Speed in list Ports at index "0" gives
        /// {"Net":{"Ports":{"0":{"Speed":{...}}}}}.
        /// </summary>
        private static JsonLikeObject ConvertToJsonLikeObject(IEnumerable<GenericAttribute> attributes, AttributeJsonFormat attributeJsonFormat)
        {
            attributeJsonFormat = attributeJsonFormat.SimplifyFromDefault();
            var attributesArray = attributes.ToArray();

            var jsonLikeObject = new JsonLikeObject();

            foreach (var genericAttribute in attributesArray)
            {
                JsonLikeObject familyObject;
                // A family's container is created on its first record and reused for every later
                // record of that family.
                if (jsonLikeObject.TryGetValue(genericAttribute.Family, out var familyToken))
                {
                    familyObject = (JsonLikeObject) familyToken;
                }
                else
                {
                    familyObject = new JsonLikeObject();
                    jsonLikeObject.Add(genericAttribute.Family, familyObject);
                }

                if (genericAttribute.IsPartOfList)
                {
                    // Under V2, lists other than EnumIndexedList become JSON arrays; under any
                    // other format, or for EnumIndexedList, the list is an object keyed by index.
                    var isJsonList = attributeJsonFormat == AttributeJsonFormat.V2 && genericAttribute.ListInfo.ListType != ListType.EnumIndexedList;
                    IJsonIndexedList listObj;
                    // An existing entry under the list name is reused when it already is an
                    // indexed list, so all indexes of one list share one container.
                    if (familyObject.TryGetValueOfType(genericAttribute.ListInfo.ListName, out IJsonIndexedList listToken))
                    {
                        listObj = listToken;
                    }
                    else
                    {
                        listObj = !isJsonList ? (IJsonIndexedList)new JsonLikeObject() : new JsonLikeArray();
                        familyObject.Add(genericAttribute.ListInfo.ListName, listObj);
                    }

                    // dynamic lets the same TryGetValue and Add calls work whether the index entry
                    // sits in a JsonLikeObject or a JsonLikeArray.
                    dynamic indexedObject;
                    if (!listObj.TryGetValue(genericAttribute.ListInfo.IndexValue, out indexedObject))
                    {
                        indexedObject = new JsonLikeObject();
                        // A Dictionary list written as an array would lose its index otherwise, so
                        // the index is stored as "_key", which CreateListAttributesFromJArray
                        // reads back.
                        if (isJsonList && genericAttribute.ListInfo.ListType == ListType.Dictionary)
                        {
                            indexedObject.Add("_key", genericAttribute.ListInfo.IndexValue);
                        }
                        listObj.Add(genericAttribute.ListInfo.IndexValue, indexedObject);
                    }

                    indexedObject.Add(genericAttribute.Name, genericAttribute.Parameters);
                    continue;
                }

                // Groups always use nested dictionaries, never arrays, whatever the format. The
                // cast below expects the group entry to have been created by this branch.
                if (genericAttribute is GenericGroupAttribute groupAttribute)
                {
                    if (!familyObject.TryGetValue(groupAttribute.GroupName, out var groupObject))
                    {
                        groupObject = new Dictionary<string, object>();
                        familyObject.Add(groupAttribute.GroupName, groupObject);
                    }

                    Dictionary<string, dynamic> indexedObject = (Dictionary<string, dynamic>)groupObject;

                    if (!indexedObject.TryGetValue(groupAttribute.IndexValue, out var indexedObjectValue))
                    {
                        indexedObjectValue = new Dictionary<string, object>();
                        indexedObject.Add(groupAttribute.IndexValue, indexedObjectValue);
                    }

                    indexedObjectValue.Add(genericAttribute.Name, genericAttribute.Parameters);
                    continue;
                }
                // Plain attributes sit directly under their family with their parameter dictionary
                // as the value.
                familyObject.Add(genericAttribute.Name, genericAttribute.Parameters);
            }
            return jsonLikeObject;
        }

        /// <summary>
        /// Incoming list may not be null
        /// </summary>
        private static Dictionary<string, object> GetJsonParametersObject(
            Dictionary<string, RalretraArgument> parameters)
        {
            // Converts each argument with DefaultConvertRalretraArgumentToDynamic and keeps the
            // input dictionary's keys.
            var paramObj = new Dictionary<string, object>();
            foreach (var kvp in parameters)
            {
                var (paramName, paramValue) = kvp;
                paramObj.Add(paramName, DefaultConvertRalretraArgumentToDynamic(paramValue));
            }

            return paramObj;
        }

        /// <summary>
        /// A name counts as a list when the model declares an attribute list of that name in the
        /// family. It also counts when an attribute of that family has an index parameter whose
        /// type carries the name, which is the group case. It is called only with a non-null model.
        /// </summary>
        private static bool IsAttributeList(RalretraModel ralretraModel, string family, string listName)
        {
            if (ralretraModel.AttributeLists.Any(al => al.Family == family && al.Name == listName))
            {
                return true;
            }
            return ralretraModel.Attributes.Any(a => a.Family == family && a.IndexParameter != null && a.IndexParameter.Type.Name == listName);
        }
        #endregion
        #region Private methods for general serialization
        /// <summary>
        /// Same conversion as the argument-dictionary overload, keyed by each value's Parameter.
        /// Dictionary.Add throws when two values share a parameter name.
        /// </summary>
        private static Dictionary<string, object> GetJsonParametersObject(List<ConfigAttributeValue> configAttributeValues)
        {
            var paramObj = new Dictionary<string, object>();
            foreach (var configAttributeValue in configAttributeValues)
            {
                paramObj.Add(configAttributeValue.Parameter, DefaultConvertRalretraArgumentToDynamic(configAttributeValue.RalretraArgument));
            }

            return paramObj;
        }

        /// <summary>
        /// Lowercases only the first character, so "DeviceGroup" becomes "deviceGroup" and
        /// "SwVersionString" becomes "swVersionString". An empty name would throw on the index
        /// access.
        /// </summary>
        private static string GetJsonPropertyName(string sharpPropertyName)
        {
            return char.ToLower(sharpPropertyName[0]) + sharpPropertyName.Substring(1);
        }

        /// <summary>
        /// For Ok results the element's OutParameters are converted to plain values under
        /// "Parameters". For any other result "Parameters" is an empty object, and "Error" is added
        /// only when the error text is non-empty.
        /// </summary>
        private static Dictionary<string, object> CreateJsonLikeResponse(RalretraElement ralretraElement)
        {
            var response = new Dictionary<string, object> { { "ResponseResult", ralretraElement.ResponseResult.ToString() } };

            if (ralretraElement.ResponseResult == ResponseResult.Ok)
            {
                response.Add("Parameters", GetJsonParametersObject(ralretraElement.OutParameters));
            }
            else
            {
                // JsonConvert writes new object() as an empty JSON object, so "Parameters" is
                // present for both outcomes.
                response.Add("Parameters", new object());
                if (!string.IsNullOrEmpty(ralretraElement.Error))
                {
                    response.Add("Error", ralretraElement.Error);
                }
            }

            return response;
        }

        #endregion
    }
}
