/*
 * Loads embedded device configurations from JSON, which may be gzip-compressed, and turns them
 * into data-collector output models that can be written out as JSON or appended to an existing
 * model. Reading runs from a file path to a stream, optionally through a GZipStream, and into
 * Newtonsoft deserialization. Conversion first resolves each configured command to a RALRETRA
 * element and attribute through a parser. It then decodes every logged response row into one
 * timestamped sample built from cloned nodes. Most failures are logged through the shared class
 * logger and reported as null, false or a status value rather than thrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.IO.Compression;
using System.IO;
using JalveLor.Robotics.Cloud.Configuration;
using JalveLor.RalretraParser;
using JalveLor.Protocols.Seltedor;

namespace JalveLor.AlleZo.EmbeddedConfig
{
    public static class EmbeddedConfigService
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns null after logging when the path does not exist. Otherwise it opens the file
        /// read-only and hands it to the stream overload, which finishes deserializing before the
        /// using block closes the file.
        /// </summary>
        public static EmbeddedConfiguration ReadEmbeddedConfig(string localConfigPath, bool isZipped = false)
        {
            if (!File.Exists(localConfigPath))
            {
                _logger.Error($"File {localConfigPath} could not be found");
                return null;
            }

            using (FileStream file = File.Open(localConfigPath, FileMode.Open, FileAccess.Read))
            {
                return ReadEmbeddedConfig(file, isZipped);
            }
        }

        /// <summary>
        /// With isZipped, the GZipStream is created with leaveOpen, so disposing it does not close
        /// the caller's stream. Without it, the StreamReader in ReadEmbeddedConfigFromStream wraps
        /// the caller's stream directly and closes it when disposed.
        /// </summary>
        public static EmbeddedConfiguration ReadEmbeddedConfig(Stream stream, bool isZipped = false)
        {
            if (isZipped)
            {
                using (GZipStream file = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true))
                {
                    return ReadEmbeddedConfigFromStream(file);
                }
            }
            else
            {
                return ReadEmbeddedConfigFromStream(stream);
            }
        }

        /// <summary>
        /// Returns false when conversion yields null or when any step throws, including file access
        /// and serialization. It returns true only after the JSON has been written and the file
        /// closed.
        /// </summary>
        public static async Task<bool> CreateDataCollectorOutputFileAsync(
            EmbeddedConfiguration embeddedConfiguration,
            string outputFilePath,
            bool zipOutput,
            CancellationToken cancellationToken)
        {
            try
            {
                DataCollectorOutputModel model = await ConvertToDataCollectorOutputModelAsync(embeddedConfiguration, cancellationToken);
                if (model == null)
                {
                    return false;
                }

                // FileMode.CreateNew throws if the file already exists, so an existing output file
                // is removed first; this lets the call overwrite it.
                if (File.Exists(outputFilePath))
                {
                    File.Delete(outputFilePath);
                }

                using (FileStream file = File.Open(outputFilePath, FileMode.CreateNew))
                {
                    if (zipOutput)
                    {
                        // The StreamWriter disposed inside SerializeConfigToStream closes this
                        // GZipStream, which writes the gzip trailer. Because leaveOpen is false,
                        // that also closes the underlying file.
                        using (GZipStream zip = new GZipStream(file, CompressionMode.Compress, leaveOpen: false))
                        {
                            SerializeConfigToStream(model, zip);
                        }
                    }
                    else
                    {
                        SerializeConfigToStream(model, file);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Disposing the StreamWriter also disposes the stream passed in, so callers cannot write
        /// to that stream afterwards. This disposal is also what completes compressed output when
        /// the stream is a GZipStream.
        /// </summary>
        private static void SerializeConfigToStream(DataCollectorOutputModel dataCollectorOutputModel, Stream stream)
        {
            using (StreamWriter file = new StreamWriter(stream))
            {
                using (JsonTextWriter writer = new JsonTextWriter(file))
                {
                    JsonSerializer jsonSerializer = new JsonSerializer();
                    jsonSerializer.Serialize(writer, dataCollectorOutputModel);
                }
            }
        }

        /// <summary>
        /// The StreamReader takes over the given stream and closes it on dispose, and the whole
        /// JSON document is read into one EmbeddedConfiguration.
        /// </summary>
        private static EmbeddedConfiguration ReadEmbeddedConfigFromStream(Stream stream)
        {
            using (StreamReader file = new StreamReader(stream))
            {
                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    JsonSerializer jsonSerializer = new JsonSerializer();
                    return jsonSerializer.Deserialize<EmbeddedConfiguration>(reader);
                }
            }
        }

        /// <param name="parser">
        /// If no <see cref="RalretraParser.Parser"/> object is passed with this argument,
        /// a <see cref="RalretraParser.Parser"/> is constructed once and then
        /// disposed after method has returned.
        /// <para>
        /// If the method is expected to be called multiple times within the lifetime of
        /// a program, consider reusing one object, in this scenario, the caller is
        /// reponsible for disposing of the given parser!
        /// </para>
        /// </param>
        internal static async Task<DataCollectorOutputModel> ConvertToDataCollectorOutputModelAsync(
            EmbeddedConfiguration embeddedConfiguration,
            CancellationToken cancellationToken,
            Parser parser = null)
        {
            if (parser != null)
            {
                //Use the given Parser object, this does not dispose of the parser, as the caller
                //is in charge of this responsibility
                return await ConvertToDataCollectorOutputModelImplAsync(embeddedConfiguration, parser, cancellationToken);
            }

            //Construct an own parser and dispose of it after use
            using (Parser ownParser = new Parser(null, null))
            {
                // Awaiting inside the using block keeps ownParser alive until the conversion has
                // finished, so it is disposed only after the awaited task completes.
                return await ConvertToDataCollectorOutputModelImplAsync(embeddedConfiguration, ownParser, cancellationToken);
            }
        }

        /// <summary>
        /// Append payload of the <see cref="EmbeddedConfiguration"/> from provided filepath to the given <see cref="DataCollectorOutputModel"/>.
        /// </summary>
        internal static async Task<DataCollectorOutputStatus> AddToDataCollectorOutputModelAsync(DataCollectorOutputModel model, string localFilePath, CancellationToken cancellationToken)
        {
            try
            {
                if (!File.Exists(localFilePath))
                {
                    _logger.Error("Could not find file " + localFilePath);
                    return DataCollectorOutputStatus.FileNotFound;
                }

                // The file is treated as gzip-compressed only when its path ends in ".gzip"; any
                // other suffix is read as plain JSON.
                EmbeddedConfiguration embeddedConfiguration = ReadEmbeddedConfig(localFilePath, localFilePath.EndsWith(".gzip"));
                // Conversion returns null on an unmatched command or a bad row. The Samples access
                // below then throws, and the catch turns that into UnknownError.
                DataCollectorOutputModel modelToAdd = await ConvertToDataCollectorOutputModelAsync(embeddedConfiguration, cancellationToken);

                //We have to make sure that the header of those configurations match before we can append
                DataCollectorOutputItem existingSample = model.Samples.First();
                // Only the first sample of each model is compared, so both models must hold at
                // least one. First throws on an empty list, and the catch reports UnknownError.
                DataCollectorOutputItem newSample = modelToAdd.Samples.First();
                // The check runs one way: every node and attribute of the existing sample must
                // appear in the new one, but extra nodes or attributes in the new sample are
                // accepted. For example, existing attributes {A} against new {A, B} pass, while
                // existing {A, B} against new {A} returns MismatchingHeaders.
                foreach (ConfigNode existingSampleNode in existingSample.Nodes)
                {
                    // Nodes are paired on both Type and Name, while the attributes below are
                    // paired on Id alone.
                    ConfigNode newSampleNode = newSample.Nodes.FirstOrDefault(n => n.Type == existingSampleNode.Type && n.Name == existingSampleNode.Name);
                    if (newSampleNode == null)
                    {
                        _logger.Error($"Could not find node {existingSampleNode.Type} {existingSampleNode.Name} in header");
                        return DataCollectorOutputStatus.MismatchingHeaders;
                    }
                    foreach (ConfigAttribute existingAttribute in existingSampleNode.Attributes)
                    {
                        ConfigAttribute newSampleAttribute = newSampleNode.Attributes.FirstOrDefault(a => a.Id == existingAttribute.Id);
                        if(newSampleAttribute == null)
                        {
                            _logger.Error("Could not find attribute " + existingAttribute.Id + " in header");
                            return DataCollectorOutputStatus.MismatchingHeaders;
                        }
                    }
                }

                // Every sample of the new model is appended, not only the first one that was
                // compared.
                model.Samples.AddRange(modelToAdd.Samples);
                return DataCollectorOutputStatus.Ok;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return DataCollectorOutputStatus.UnknownError;
            }
        }

        /// <summary>
        /// Builds one sample per logged response. getterRalretraElements is a flat list in
        /// node-then-command order, and each response field from index 1 onward is paired with the
        /// next entry in that list. Returns null when any command cannot be matched, or when a
        /// response has the wrong number of fields. On cancellation, whatever has been built so far
        /// is returned.
        /// </summary>
        private static async Task<DataCollectorOutputModel> ConvertToDataCollectorOutputModelImplAsync(
            EmbeddedConfiguration embeddedConfiguration,
            Parser parser,
            CancellationToken cancellationToken)
        {
            LinkManagerEncoder encoder = new LinkManagerEncoder();

            // getterRalretraElements and the Attributes lists of normalDeviceNodes grow in
            // lockstep, one entry per command. This keeps the flat index used when decoding
            // responses aligned with the node-then-attribute iteration order.
            List<RalretraElement> getterRalretraElements = new List<RalretraElement>();
            List<ConfigNode> normalDeviceNodes = new List<ConfigNode>();
            foreach (EmbeddedConfigNode configNode in embeddedConfiguration.Nodes)
            {
                // A cancellation token stays cancelled, so if this loop stops early, the response
                // loop below also breaks on its first check. The result is then a model with no
                // samples.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                RalretraModel model = await parser.LoadModelAsync(configNode.RalretraDefinitionFile, cancellationToken);

                ConfigNode node = new ConfigNode()
                {
                    Attributes = new List<ConfigAttribute>(),
                    Name = configNode.Name,
                    RalretraDefinitionFile = configNode.RalretraDefinitionFile,
                    Type = configNode.Type
                };

                // The node is registered before its attributes are filled; the attributes added
                // below reach it through this same reference.
                normalDeviceNodes.Add(node);

                foreach (EmbeddedConfigCommand command in configNode.Commands)
                {
                    // A command matches the first RALRETRA element whose protocol has both msgType and
                    // subCmd equal to the command's values.
                    RalretraElement element = model.Elements.FirstOrDefault(elem =>
                        elem.Protocol.TryGetValue("msgType", out string msgType) && msgType == command.MessageType &&
                        elem.Protocol.TryGetValue("subCmd", out string subCMD) && subCMD == command.SubCmd);

                    if (element == null)
                    {
                        _logger.Error("Could not find RalretraElement for " + command.Description + " in RALRETRA definition " + configNode.RalretraDefinitionFile);
                        return null;
                    }

                    // Description must contain '('. The text before the first '(' names the
                    // getter: "abc(1)" yields "abc", which is compared with each attribute's Get
                    // value. Without '(', IndexOf returns -1 and Substring throws.
                    string commandAndFamily = command.Description.Substring(0, command.Description.IndexOf('('));
                    RalretraAttribute attribute = model.Attributes.FirstOrDefault(att => att.Get == commandAndFamily);
                    
                    if (attribute == null)
                    {
                        _logger.Error($"Could not find RalretraAttribute for {commandAndFamily} in RALRETRA definition {configNode.RalretraDefinitionFile}");
                        return null;
                    }

                    // An element is added only after both lookups succeed, because a failed lookup
                    // ends the whole conversion with null.
                    getterRalretraElements.Add(element);

                    // An empty or null payload is stored as a null Index rather than as an empty
                    // string.
                    node.Attributes.Add(new ConfigAttribute()
                    {
                        Family = attribute.Family,
                        Name = attribute.Name,
                        Index = string.IsNullOrEmpty(command.Payload) ? null : command.Payload
                    });
                }
            }

            DataCollectorOutputModel outputModel = new DataCollectorOutputModel();
            // LogResponses must be non-null here. A configuration without a "responses" key leaves
            // it null, and Select then throws.
            foreach (string resp in embeddedConfiguration.LogResponses.Select(item => item.ResponseString))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                // Each row is comma-separated: field 0 is the timestamp, followed by one field per
                // getter element. With three elements, "t,a,b,c" splits into 4 fields and passes
                // the check, since 3 == 4 - 1.
                string[] stringResponses = resp.Split(',');
                if (getterRalretraElements.Count != stringResponses.Length - 1)
                {
                    _logger.Error($"Length of embedded config response: {resp}, does not match the length of active RalretraElements: {getterRalretraElements.Count}");
                    return null;
                }

                // DateTime.Parse throws on an unparseable first field, and this method does not
                // catch that exception.
                DataCollectorOutputItem outputItem = new DataCollectorOutputItem()
                {
                    Timestamp = DateTime.Parse(stringResponses[0])
                };

                //Clone nodes, so that we can reuse these in the next loop
                outputItem.Nodes = normalDeviceNodes.Select(n => n.Clone()).ToList();

                // i starts at 1 to skip the timestamp, and field i pairs with element i - 1. So
                // the first attribute of the first node reads field 1 and element 0.
                int i = 1;
                foreach (ConfigNode outputNode in outputItem.Nodes)
                {
                    foreach (ConfigAttribute outputAttribute in outputNode.Attributes)
                    {
                        if (i > stringResponses.Length)
                        {
                            _logger.Error("Length of embedded config response: " + resp + ", does not match length of active RalretraElements");
                            return null;
                        }

                        // The element is the instance held by the loaded model and is reused for
                        // every row. Its OutParameters therefore hold the values of whichever
                        // field was decoded last.
                        RalretraElement element = getterRalretraElements[i - 1];
                        string stringResponse = stringResponses[i];
                        // Both "*" and "-" set every out parameter to zero instead of decoding
                        // anything.
                        if (stringResponse == "*" || stringResponse == "-")
                        {
                            foreach (RalretraArgument item in element.OutParameters.Values)
                            {
                                //Explicitly set all out parameters to 0, if the response was '-' or '*'
                                item.Value = 0;
                            }
                        }
                        else if (Extensions.TryParseHexStringToBytes(stringResponse, out byte[] resultData))
                        {
                            // The buffer spans the whole parsed byte array. Decoding starts at
                            // offset 0 and writes its results into the element's OutParameters.
                            MessageReceiveBuffer messageReceive = new MessageReceiveBuffer()
                            {
                                Data = resultData,
                                PayloadOffset = 0,
                                PayloadLength = resultData.Length
                            };

                            encoder.DecodeOutParameters(messageReceive, 0, element);
                        }
                        else
                        {
                            _logger.Error($"Failed to parse \"{stringResponse}\", which is neither a hexadecimal value nor any of these strings: \"*\", \"-\"");
                            // A field that fails to parse is skipped, and i still advances so the
                            // next attribute is paired with its own field and element.
                            i++;
                            continue;
                        }

                        // Values are captured here as strings and cloned arguments because the
                        // same element's OutParameters are overwritten when the next row is
                        // decoded.
                        outputAttribute.Values = element.OutParameters.Select(param => new ConfigAttributeValue()
                        {
                            Parameter = param.Key,
                            Value = param.Value.ValueAsString,
                            RalretraArgument = param.Value.CloneArgument(),
                        }).ToList();

                        i++;
                    }
                }

                // A sample is added only after all its fields are processed. An early return of
                // null discards the samples already collected.
                outputModel.Samples.Add(outputItem);
            }

            return outputModel;
        }
    }
}
