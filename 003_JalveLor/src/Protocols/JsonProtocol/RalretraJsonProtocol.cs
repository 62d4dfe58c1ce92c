/*
 * Runs the Ralretra protocol over UTF-8 JSON. InitAsync activates a small bootstrap model, asks
 * the device for a model version and then loads and activates the full model for that version.
 * Outgoing elements are sent as their complete command text. Each JSON reply fills the pending
 * request's out parameters or error text before the matching response event is raised. Firmware,
 * disconnect, event-matching and byte-decoding hooks throw NotImplementedException.
 */
using Newtonsoft.Json;
using JalveLor.Format;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using System.Runtime.CompilerServices;
using System.Text;
using JalveLor.Exceptions;

namespace JalveLor.Protocols.JsonProtocol
{
    public class RalretraJsonProtocol : IProtocol
    {
        public const string ProtocolName = "RalretraJsonProtocol";
        private static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly IParser _parser;
        private readonly Encoding _encoding = Encoding.UTF8;

        public RalretraJsonProtocol(IParser parser) => _parser = parser;

        public event EventHandler<ResponseOkArgs>? HandleResponse;

        public event EventHandler<ResponseNotOkArgs>? HandleResponseNotOk;

        public event EventHandler<ProtocolEventArgs>? HandleEvent;

        public event EventHandler<ProtocolLogEventArgs>? HandleLogEvent;

        public event EventHandler<Dictionary<string, object>>? HandleCustomSettings;

        public event EventHandler<string>? SendMessageRequested;

        public string Name() => ProtocolName;

        public void Reset()
        {
        }

        public string RalretraStatusMessage()
        {
            // The same command is used below as the fallback version query.
            return "LinkManager.GetVersionString()";
        }

        public async Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> ralretraHeaderProtocol, CancellationToken cancellationToken)
        {
            // Verbatim interpolated string: doubled braces and quotes yield literal JSON, and
            // nothing is interpolated; it declares the three methods, whose out parameters the
            // queries below read.
            var ralretraDefinition = @$"
        {{
        ""header"":{{}},
        ""types"": [],
        ""methods"":[    
            {{
                ""command"": ""GetVersionString"",
                ""family"": ""LinkManager"",
                ""inParams"": [],
                ""outParams"": [
                      {{
                        ""name"": ""swVersion"",
                        ""type"": ""ascii"",
                        ""length"":""0""
                      }}
                ], 
                ""protocol"": []                
            }},
            {{
                ""command"": ""GetModelVersion"",
                ""family"": ""Ralretra"",
                ""inParams"": [],
                ""outParams"": [
                      {{
                        ""name"": ""version"",
                        ""type"": ""ascii"",
                        ""length"":""0""
                      }}
                ], 
                ""protocol"": []                
            }},
            {{
                ""command"": ""GetCompleteModel"",
                ""family"": ""Ralretra"",
                ""inParams"": [],
                ""outParams"": [
                      {{
                        ""name"": ""model"",
                        ""type"": ""ascii"",
                        ""length"":""0""
                      }}
                ], 
                ""protocol"": []                
            }}
        ]}}";

            var defaultModel = _parser.LoadModelFromJson(ProtocolName, ralretraDefinition);
            _parser.SetActiveModel(defaultModel);

            // Yields the named string parameter only when the reply is Ok and the parameter can be
            // read as a string; any other outcome gives null.
            async Task<string?> queryParameter(string command, string parameterName)
            {
                var element = await device.SendAsync(command, cancellationToken);
                if (element.ResponseResult == ResponseResult.Ok && element.TryGetParameter<string>(parameterName, out var value))
                {
                    return value;
                }
                return null;
            }
            // The model version is tried first and the software version string only if that yields
            // null; if both are null, initialisation fails with JalveLorException.
            var version = await queryParameter("Ralretra.GetModelVersion()", "version") ?? await queryParameter("LinkManager.GetVersionString()", "swVersion");

            if (version == null)
            {
                throw new JalveLorException("Failed to establish Ralretra-model");
            }
            // The model loaded for the version replaces the bootstrap model as the active one.
            var model = await _parser.LoadModelAsync(version, cancellationToken);
            _parser.SetActiveModel(model);
            return new List<string>();
        }

        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            transactionId = 0;
            // Transaction ids are always 0; the element's complete command text is sent as UTF-8
            // bytes.
            return _encoding.GetBytes(ralretraElement.GetCompleteCommand());
        }

        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            throw GetNotImplementedException();
        }

        public void Add(byte[] data, RalretraElement? pendingRequest)
        {
            // The reply is deserialized before the pending-request check, so a reply with no
            // request is still parsed before being logged and discarded.
            var jsonResponse = JsonConvert.DeserializeObject<ResponseJsonModel>(_encoding.GetString(data));

            if (pendingRequest == null)
            {
                _logger.Warn($"Received a reply with no pending request: {_encoding.GetString(data)}");
                return;
            }

            pendingRequest.ResponseResult = jsonResponse.ResponseResult;

            if (pendingRequest.ResponseResult == ResponseResult.Ok)
            {
                // Each returned parameter is assigned to the out parameter of the same name; names
                // the element does not declare are logged and skipped.
                foreach (var (key, value) in jsonResponse.Parameters)
                {
                    var name = key;
                    var dynamicValue = (dynamic)value;

                    if (!pendingRequest.OutParameters.TryGetValue(name, out var parameter))
                    {
                        _logger.Warn($"Could not find parameter called \"{name}\" under RalretraElement {pendingRequest.FamilyAndCommand}");
                        continue;
                    }

                    parameter.SafeAssignValue(dynamicValue);
                }
            }
            else
            {
                // For non-Ok results the reply's message becomes the element's error text.
                pendingRequest.Error = jsonResponse.Message;
            }

            // Only Ok and Error raise a handler; any other ResponseResult leaves the request
            // updated but unannounced.
            switch (pendingRequest.ResponseResult)
            {
                case ResponseResult.Ok:
                    HandleResponse?.Invoke(this, new ResponseOkArgs { Element = pendingRequest, RawMessage = data, TransactionId = 0 });
                    break;
                case ResponseResult.Error:
                    HandleResponseNotOk?.Invoke(this, new ResponseNotOkArgs { Element = pendingRequest, RawMessage = data, TransactionId = 0, Error = pendingRequest.Error });
                    break;
            }
        }

        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            throw GetNotImplementedException();
        }

        public void ElementFromTransactionId(Func<int, RalretraElement?> callback)
        {
        }
        public void DeviceDisconnected()
        {
            throw GetNotImplementedException();
        }

        public void FirmwareUpdateWillBegin()
        {
            throw GetNotImplementedException();
        }

        public void FirmwareUpdateDidEnd()
        {
            throw GetNotImplementedException();
        }

        /// <summary>
        /// CallerMemberName fills in the calling method, so DeviceDisconnected produces
        /// "DeviceDisconnected is not implemented"; the exception is returned so call sites can
        /// throw it.
        /// </summary>
        private Exception GetNotImplementedException([CallerMemberName] string name = null)
        {
            return new NotImplementedException($"{name} is not implemented");
        }
    }
}
