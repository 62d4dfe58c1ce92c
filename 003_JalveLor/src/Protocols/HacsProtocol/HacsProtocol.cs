/*
 * Converts between Ralretra elements and the Hacs link's ASCII text. Outgoing elements become
 * their commandString plus a tag/value pair for each Int32 input parameter. Incoming bytes go
 * through Add: with a pending request, the reply's shape and the request's name decide Ok or
 * error; with none, the text is searched for an event from the parser's loaded model. Results come
 * out only through the HandleResponse, HandleResponseNotOk and HandleEvent events, and outgoing
 * transaction ids are always 0.
 */
using NLog;
using System.Text;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Protocols.HacsProtocol
{
    /// <summary>
    /// Provides Ralretra methods for the Hacs link protocol. Supports events and error messages.
    /// </summary>
    public sealed class HacsProtocol : IProtocol
    {
        public HacsProtocol(IParser parser)
        {
            if (parser == null) throw new ArgumentNullException(nameof(parser));

            _parser = parser;
            _log = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Keys into an element's Protocol and OutParameters dictionaries; resultString receives
        /// the decoded text of both responses and events.
        /// </summary>
        private const string ResultString = "resultString";
        private const string EventString = "eventString";
        private const string CommandString = "commandString";
        /// <summary>
        /// Pending requests are recognised by comparing Family + "." + Command + "()" with these
        /// two strings, so they must keep exactly that form and casing.
        /// </summary>
        private const string DeviceStatusCommand = "HacsProto.CheckStatus()";
        private const string DeviceInitCommand = "HacsProto.Init()";
        /// <summary>
        /// Only a reply equal to this text, compared case-sensitively, counts as success for status
        /// and init requests.
        /// </summary>
        private const string ExpectedDeviceStatusResponse = "--gen device {connected}";

        private readonly IParser _parser;
        private readonly Logger _log;

        public event EventHandler<ResponseOkArgs>? HandleResponse;
        public event EventHandler<ResponseNotOkArgs>? HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs>? HandleEvent;
        public event EventHandler<ProtocolLogEventArgs>? HandleLogEvent;
        public event EventHandler<Dictionary<string, object>>? HandleCustomSettings;
        public event EventHandler<string>? SendMessageRequested;

        public void Add(byte[] data, RalretraElement? pendingRequest)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            // A non-null pending request means the bytes are its reply; otherwise they are treated
            // as an unsolicited event.
            if (pendingRequest != null)
            {
                RaiseHandleResponse(data, pendingRequest);
            }
            else
            {
                RaiseHandleEvent(data);
            }
        }

        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            if (ralretraElement == null) throw new ArgumentNullException(nameof(ralretraElement));
            if (payload == null) throw new ArgumentNullException(nameof(payload));

            // The whole payload is decoded as ASCII, where bytes above 127 become '?', and stored
            // unparsed in resultString.
            ralretraElement.OutParameters[ResultString].Value = Encoding.ASCII.GetString(payload);
        }

        public void DeviceDisconnected()
        {
            // Nothing done here
        }

        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            // Always false, so no element is ever matched to an event id through this method.
            return false;
        }

        public void ElementFromTransactionId(Func<int, RalretraElement?> callback)
        {
        }

        public void FirmwareUpdateDidEnd()
        {
            // Nothing done here
        }

        public void FirmwareUpdateWillBegin()
        {
            // Nothing done here
        }

        public Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> ralretraHeaderProtocol, CancellationToken cancel)
        {
            // The built-in Minimal definition is made active first; a null result aborts
            // initialisation with NotSupportedException after logging and publishing an issue.
            var model = _parser.LoadModelFromJson("Minimal", HacsRalretraDefinition.Minimal);
            if (model != null)
            {
                _log.Trace("Default HACS RALRETRA definition loaded from JalveLor.");
                _parser.SetActiveModel(model);
            }
            else
            {
                var errorMessage = "Failed to load the default HACS RALRETRA definition Minimal from JalveLor.";
                _log.Error(errorMessage);
                IssuePublisher.Error("Failed to load minimal model, see log for details.");
                throw new NotSupportedException(errorMessage);
            }

            // User-defined definitions are loaded only when the parser has a non-blank default
            // definition, after the Minimal model is already active.
            if (!string.IsNullOrWhiteSpace(_parser?.DefaultRalretraDefinition))
            {
                _parser.LoadUserDefinedDefinitions();
            }

            // Completes synchronously with a single entry, the init command text.
            return Task.FromResult(new List<string> { DeviceInitCommand });
        }

        public string Name()
        {
            return "Hacs";
        }

        public void Reset()
        {
            // Nothing done here
        }

        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            if (ralretraElement == null) throw new ArgumentNullException(nameof(ralretraElement));

            // No transaction id is used, so every outgoing element gets 0.
            transactionId = 0;
            var commandString = ralretraElement.Protocol[CommandString];
            // With no input parameters the command string is sent alone.
            if (ralretraElement.InParameters.Count == 0)
            {
                return Encoding.ASCII.GetBytes(commandString);
            }

            StringBuilder builder = new StringBuilder(commandString);
            foreach (var parameter in ralretraElement.InParameters.Values)
            {
                // Only Int32 parameters are appended, each as its first tag and value; a
                // commandString "Move" with an Int32 parameter tagged "-s" of value 10 gives "Move
                // -s 10", and parameters of other types are dropped.
                if (parameter.Type.SimpleType == RalretraSimpleType.Int32)
                {
                    builder.Append($" {parameter.Tags[0]} {parameter.ValueAsString}");
                }
            }

            return Encoding.ASCII.GetBytes(builder.ToString());
        }

        public string RalretraStatusMessage()
        {
            return DeviceStatusCommand;
        }

        private bool IsStatusMessage(RalretraElement pendingRequest)
        {
            // A request with Family "HacsProto" and Command "CheckStatus" builds
            // "HacsProto.CheckStatus()" and matches.
            if ((pendingRequest.Family + "." + pendingRequest.Command + "()").Equals(DeviceStatusCommand))
            {
                return true;
            }

            return false;
        }

        private bool IsInitMessage(RalretraElement pendingRequest)
        {
            if ((pendingRequest.Family + "." + pendingRequest.Command + "()").Equals(DeviceInitCommand))
            {
                return true;
            }

            return false;
        }

        private bool StatusMessageSuccessful(string response)
        {
            if (response.Equals(ExpectedDeviceStatusResponse))
            {
                return true;
            }

            return false;
        }

        private void ManageGeneralMessageOk(string response, RalretraElement pendingRequest, byte[] data)
        {
            pendingRequest.OutParameters[ResultString].Value = response;
            pendingRequest.ResponseResult = ResponseResult.Ok;
            HandleResponse?.Invoke(this, new ResponseOkArgs { Element = pendingRequest, RawMessage = data });
        }

        private void ManageGeneralMessageNotOk(RalretraElement pendingRequest, byte[] data)
        {
            pendingRequest.ResponseResult = ResponseResult.Error;
            HandleResponseNotOk?.Invoke(this, new ResponseNotOkArgs { Element = pendingRequest, RawMessage = data });
        }

        private void ManageStatusMessage(string response, RalretraElement pendingRequest, byte[] data)
        {
            if (StatusMessageSuccessful(response))
            {
                ManageGeneralMessageOk(response, pendingRequest, data);
            }
            else
            {
                ManageGeneralMessageNotOk(pendingRequest, data);
            }
        }

        private void ManageInitMessage(string response, RalretraElement pendingRequest, byte[] data)
        {
            // Init replies are judged by the same expected status text as status replies, so any
            // other reply to the init command is reported as an error.
            if (StatusMessageSuccessful(response))
            {
                ManageGeneralMessageOk(response, pendingRequest, data);
            }
            else
            {
                ManageGeneralMessageNotOk(pendingRequest, data);
            }
        }

        private void RaiseHandleResponse(byte[] data, RalretraElement pendingRequest)
        {
            var stringResponse = Encoding.ASCII.GetString(data);

            // A reply counts as well-formed only if it starts with "--", contains "{" anywhere and
            // ends with "}"; "--gen device {connected}" passes, while "ok" goes straight to the
            // error path.
            if (stringResponse.StartsWith("--") && stringResponse.Contains("{") && stringResponse.EndsWith("}"))
            {
                if (IsStatusMessage(pendingRequest))
                {
                    ManageStatusMessage(stringResponse, pendingRequest, data);
                }
                else if (IsInitMessage(pendingRequest))
                {
                    ManageInitMessage(stringResponse, pendingRequest, data);
                }
                else
                {
                    // Well-formed replies to any other request are Ok, with the full reply text
                    // stored in resultString.
                    ManageGeneralMessageOk(stringResponse, pendingRequest, data);
                }
            }
            else
            {
                ManageGeneralMessageNotOk(pendingRequest, data);
            }
        }

        private void RaiseHandleEvent(byte[] data)
        {
            var searchString = Encoding.ASCII.GetString(data);

            RalretraElement? matchingEvent = null;
            string? matchingEventString = null;
            // Matching is a case-insensitive substring test of each event's eventString, and the
            // first match in model order wins; events without an eventString are skipped.
            foreach (var ralretraEvent in _parser.LoadedModel.Events)
            {
                if (ralretraEvent.Protocol.TryGetValue(EventString, out var eventString))
                {
                    if (searchString.ToUpper().Contains(eventString.ToUpper()))
                    {
                        matchingEvent = ralretraEvent;
                        matchingEventString = eventString;
                        break;
                    }
                }
            }

            // When no event matches, the data is dropped and no handler is raised.
            if (matchingEvent != null && !string.IsNullOrWhiteSpace(matchingEventString))
            {
                var clonedEvent = matchingEvent.CloneElement();
                // Remove event string, which in JSON file is defined as for instance
                // "protocol": {"commandString": "\\x04","eventString": "\\x01motionStartedFirst"},)
                // So when received this string we have "\x01motionStartedFirststartedx" for instance
                int index = searchString.IndexOf(matchingEventString, StringComparison.OrdinalIgnoreCase);
                if (index != -1)
                {
                    // The result is the trimmed text after the first case-insensitive occurrence
                    // of the event string; for event string "started" and data "Motor STARTED
                    // now", index is 6, startIndex is 13 and the result is "now".
                    int startIndex = index + matchingEventString.Length;
                    clonedEvent.OutParameters[ResultString].Value = searchString.Substring(startIndex).Trim();
                }

                // The raw bytes travel with the element returned by CloneElement, so the model's
                // own event element is not the one written to.
                clonedEvent.Received = data;
                HandleEvent?.Invoke(this, new ProtocolEventArgs { Element = clonedEvent });
            }
        }
    }
}
