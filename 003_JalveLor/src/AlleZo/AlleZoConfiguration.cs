/*
 * Applies configuration items to a live node, and turns them into encoded command lists for the
 * embedded configurator. ApplyAsync loads the RALRETRA model for the node's model version. For
 * each item it sends a setter command through the node's IAlleZo interface, then a getter to read
 * it back, and returns false on the first failure. GetNodeInEmbeddedFormatAsync loads the model
 * named by the node's definition file and builds one EmbeddedConfigCommand per item with
 * GetCommand. GetCommand parses the command text into an element and hex-encodes its payload and,
 * optionally, its expected response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;

using JalveLor.Exceptions;
using JalveLor.Linking;
using JalveLor.Protocols.Seltedor;
using JalveLor.AlleZo.EmbeddedConfig;
using JalveLor.RalretraParser;

namespace JalveLor.AlleZo
{
    public class AlleZoConfiguration
    {
        /// <summary>Asynchronously apply the specified configuration to the given node
        /// on all connected IO systems.</summary>
        /// <param name="node">The node whose configuration is to be changed.</param>
        /// <param name="configItems">The configuration to apply to that node.</param>
        /// <param name="cancel">The cancellation token.</param>
        public async Task<bool> ApplyAsync (INode node, IList<ConfigItem> configItems, CancellationToken cancel)
        {
            // The token is also passed into LoadModelAsync and SendAsync, so cancellation can stop
            // the work after it has started.
            return await Task.Run(async () =>
            {
                Parser p = new Parser(null, null);
                // This load sits outside the try, so its exceptions reach the caller instead of
                // turning into false. The model is set active before the loop, which looks
                // attributes up in p.LoadedModel.
                RalretraModel model = await p.LoadModelAsync(node.ModelVersion, cancel);
                p.SetActiveModel(model);

                try
                {
                    foreach (ConfigItem configItem in configItems)
                    {
                        _logger.Trace("ConfigItem: " + configItem.Family + "." + configItem.Name);

                        // First throws when no attribute matches the family and name; the catch
                        // below turns that into false.
                        RalretraAttribute? attribute = p.LoadedModel.Attributes.First(a => a.Family == configItem.Family && a.Name == configItem.Name);
                        // Values {mode:2, rate:10} become "mode:2,rate:10", in the dictionary's
                        // enumeration order.
                        var kvs = configItem.Values.Select(a => a.Key + ":" + a.Value);
                        string parameters = String.Join(",", kvs);

                        // Items are handled one at a time, so items before one without a setter
                        // have already been sent and stay applied.
                        if (string.IsNullOrEmpty(attribute.Set))
                        {
                            _logger.Error(attribute.Family + "." + attribute.Name + " has no setter");
                            return false;
                        }

                        string commandString = attribute.Set + "(" + parameters + ")";
                        // The node must also implement IAlleZo, otherwise the cast throws and
                        // the catch returns false.
                        var setResponse = await ((IAlleZo)node).SendAsync(commandString, cancel, 300, false, model, node.Id);
                        if (setResponse.ResponseResult != ResponseResult.Ok)
                        {
                            _logger.Error("Response error (" + setResponse.Error + ") when trying to apply configuration with command: " + commandString);
                            return false;
                        }

                        //read-back the configuration
                        string getParameters = string.Empty;
                        // The read-back takes the index from Values when present, else from
                        // configItem.Index. With ParamIndex "ch" and Values containing ch:3 this
                        // gives "ch:3"; without it and with Index "1" it gives "ch:1". Only the
                        // response status is checked, not the returned values.
                        if (!string.IsNullOrEmpty(attribute.ParamIndex))
                        {
                            getParameters = attribute.ParamIndex + ":" + (configItem.Values.TryGetValue(attribute.ParamIndex, out string? indexValue) ? indexValue : configItem.Index);
                        }
                        var getResponse = await ((IAlleZo)node).SendAsync(attribute.Get + "(" + getParameters + ")", cancel, 300, false, model, node.Id);

                        if (getResponse.ResponseResult != ResponseResult.Ok)
                        {
                            _logger.Error("Response error (" + getResponse.Error + ") when trying to confirm configuration with command: " + commandString);
                            return false;
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    return false;
                }

                // Reached only when every item was set and read back with Ok; an empty list also
                // gives true.
                return true;
            }, cancel);

        }

        /// <summary>Asynchronously retrieves details of given node's configuration
        /// and returns it in a format for embedded Configurator.</summary>
        /// <param name="node">The node on which the configuration is to be retrieved</param>
        /// <param name="configItems">The configuration to retrieve from that node.</param>
        /// <param name="cancel">The cancellation token.</param>
        public async Task<EmbeddedConfigNode> GetNodeInEmbeddedFormatAsync (Robotics.Cloud.Configuration.ConfigNode node, IList<ConfigItem> configItems, CancellationToken cancel, bool useDataCollectorFormat = false)
        {
            return await Task.Run(async () =>
            {
                // Copies name, type and definition file; Commands is filled after the loop.
                var nodeEmb = new EmbeddedConfigNode { Name = node.Name, Type = node.Type, RalretraDefinitionFile = node.RalretraDefinitionFile, };
                var encoder = new LinkManagerEncoder();
                Parser p = new Parser(null, null);
                RalretraModel model = await p.LoadModelAsync(node.RalretraDefinitionFile, cancel);
                p.SetActiveModel(model);
                List<EmbeddedConfigCommand> commands = new List<EmbeddedConfigCommand>();
                foreach (var configItem in configItems)
                {
                    try
                    {
                        // The node type doubles as the link id for parsing and encoding. The
                        // data-collector flag suppresses the expected response.
                        commands.Add(GetCommand(p, configItem, encoder, (uint)node.Type, useDataCollectorFormat));
                    }
                    catch (JalveLorConfigurationException)
                    {
                        // Rethrown unchanged so configuration errors are not wrapped a second
                        // time.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        string reason = $"Failed to add config item: {configItem.Family} {configItem.Name}, {ex.Message}";
                        _logger.Error(reason);
                        _logger.Error(ex);
                        // One failing item aborts the whole node; no partial list is returned.
                        throw new JalveLorConfigurationException(reason, ex);
                    }
                }

                nodeEmb.Commands = commands.ToArray();
                return nodeEmb;
            }, cancel);
        }

        /// <summary>
        /// Encodes into a scratch 1000-byte buffer with a throwaway DeviceNode whose PayloadType is
        /// 1. The buffer and written length are discarded; only the element's
        /// InParametersAsByteArray is kept, as hex.
        /// </summary>
        internal static string GetPayload (LinkManagerEncoder encoder, RalretraElement element, uint linkId)
        {
            encoder.Encode(element, linkId, 1, new byte[1000], 0, new DeviceNode(null, null, null, linkId, null, null) { PayloadType = 1 }, out int _);
            return ByteArrayToString(element.InParametersAsByteArray);
        }

        private static EmbeddedConfigCommand GetCommand (IParser parser, ConfigItem item, LinkManagerEncoder encoder, uint linkId, bool excludeExpectedResponse = false)
        {
            // A missing attribute is reported as a configuration exception naming the model
            // version, rather than the generic exception First would raise.
            var attribute = parser.LoadedModel.Attributes.FirstOrDefault(a => a.Family == item.Family && a.Name == item.Name);
            if (attribute == null)
            {
                throw new JalveLorConfigurationException(
                    $"Could not find attribute with name: {item.Name} and family: {item.Family} in ralretraDefinitionFile {parser.LoadedModel.Version}");
            }

            string commandString;
            string parameters = string.Empty;
            RalretraElement ralretraElement;
            if (item.UseGetter)
            {
                // A getter carries at most the index, for example "get(ch:2)"; the other Values
                // are used later as expected outputs.
                if (!string.IsNullOrEmpty(attribute.ParamIndex))
                {
                    parameters = attribute.ParamIndex + ":" + item.Index;
                }
                commandString = attribute.Get + "(" + parameters + ")";
            }
            else
            {
                // itemValues is the same dictionary as item.Values, so the Remove below changes
                // the caller's item.
                var itemValues = item.Values;
                // item.Index wins over any index entry in Values. With ParamIndex "ch", Index "2"
                // and Values {ch:5, rate:10}, the result is "ch:2,rate:10".
                if (!string.IsNullOrEmpty(attribute.ParamIndex) && !string.IsNullOrEmpty(item.Index))
                {
                    // If the request has more than one parameter the exclude the index as there shouldnt be any other parameters but we clearly need the index from the configuration
                    parameters = attribute.ParamIndex + ":" + item.Index;
                    itemValues?.Remove(attribute.ParamIndex);
                }
                if (item.Values != null)
                {
                    // The comma is only needed when an index was already written.
                    if (parameters != string.Empty)
                    {
                        parameters += ",";
                    }
                    parameters += string.Join(",", itemValues.Select(a => a.Key + ":" + a.Value));
                }
                commandString = attribute.Set + "(" + parameters + ")";
            }
            ralretraElement = parser.StringToRalretraElement(commandString, parser.LoadedModel, linkId);
            // NoRalretraElement is the parser's result for text that matches no element.
            if (ralretraElement is NoRalretraElement)
            {
                throw new JalveLorConfigurationException("Could not find RALRETRA element matching: " + commandString);
            }

            // For getters, the given values are written into the out parameters, so
            // GetExpectedResponse encodes the response the device should return.
            if (item.UseGetter && item.Values != null)
            {
                foreach (KeyValuePair<string, RalretraArgument> pair in ralretraElement.OutParameters)
                {
                    if (item.Values.TryGetValue(pair.Key, out string? value))
                    {
                        if (pair.Value.Type.SimpleType == RalretraSimpleType.Bool)
                        {
                            // For booleans, any integer text maps to nonzero-is-true ("0" false,
                            // "2" true); other text goes to Convert.ToBoolean, which throws on
                            // anything but true or false.
                            if (int.TryParse(value, out int intvalue))
                            {
                                pair.Value.Value = intvalue != 0;
                            }
                            else
                            {
                                pair.Value.Value = Convert.ToBoolean(value);
                            }
                        }
                        else
                        {
                            pair.Value.Value = value;
                        }
                    }
                }
            }

            // msgType and subCmd are read from the element's Protocol dictionary.
            var cmd = new EmbeddedConfigCommand
            {
                Description = commandString,
                MessageType = ralretraElement.Protocol["msgType"],
                SubCmd = ralretraElement.Protocol["subCmd"],
                Payload = GetPayload(encoder, ralretraElement, linkId),
                ExpectedResponse = excludeExpectedResponse ? null : GetExpectedResponse(encoder, ralretraElement, linkId)
            };
            return cmd;
        }

        /// <summary>
        /// Returns null when there are no out parameters, so the JSON omits expectedRsp. Otherwise
        /// a clone with in and out parameters swapped is encoded, since the encoder writes the in
        /// parameters.
        /// </summary>
        private static string? GetExpectedResponse (LinkManagerEncoder encoder, RalretraElement element, uint linkId)
        {
            if (element.OutParameters == null || !element.OutParameters.Any())
            {
                return null;
            }
            RalretraElement response = element.CloneElement();
            response.InParameters = element.OutParameters;
            response.OutParameters = element.InParameters;
            encoder.Encode(response, linkId, 1, new byte[1000], 0, new DeviceNode(null, null, null, linkId, null, null) { PayloadType = 1 }, out int _);
            return ByteArrayToString(response.InParametersAsByteArray);
        }

        /// <summary>
        /// A null array gives an empty string. Each byte becomes two uppercase hex digits, so
        /// {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        private static string? ByteArrayToString (byte[] ba)
        {
            if (ba == null)
            {
                return "";
            }
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:X2}", b);
            }
            return hex.ToString().Trim();
        }

        /// <summary>
        /// Only ApplyAsync and GetNodeInEmbeddedFormatAsync log through this instance logger; the
        /// static helpers do not.
        /// </summary>
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    }
}
