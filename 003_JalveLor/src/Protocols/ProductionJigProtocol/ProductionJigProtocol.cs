/*
 * Speaks a line-based text protocol. RalretraElementToByteArray formats a request as a
 * "Family.Command" line with space-separated arguments, encodes it as Latin1, and remembers the
 * element as the one awaiting a reply. Add collects incoming text, splits it into
 * "\r\n"-terminated lines, and passes each line to CheckResponse. There, lines build up until a
 * closing OK or ERROR line. OK parses the collected text into the remembered element's out
 * parameters and raises HandleResponse; ERROR raises HandleResponseNotOk. Lines starting with
 * EVENT are matched against the parser's loaded events and raised through HandleEvent. Replies are
 * tied to the last formatted request and not to an id, so only one request can be outstanding at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Protocols.ProductionJigProtocol
{
    public class ProductionJigProtocol : IProtocol
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Ends every outgoing request, and is the separator Add splits incoming text on.
        /// </summary>
        private const string End = "\r\n";

        /// <summary>
        /// Compared by exact string equality against a whole line, so a line such as "OK 1" does
        /// not close a response.
        /// </summary>
        private const string Ok = "OK";

        private const string Error = "ERROR";

        /// <summary>
        /// Matched with StartsWith, so any line beginning with these letters is treated as an
        /// event.
        /// </summary>
        private const string Event = "EVENT";
        
        private readonly IParser _parser;
        /// <summary>
        /// Set by each RalretraElementToByteArray call and read when an OK or ERROR line arrives.
        /// </summary>
        private RalretraElement _activeRalretraElement;
      
        /// <summary>
        /// Reply lines received since the last OK or ERROR line, EVENT lines left out. They are
        /// joined with spaces to form the response payload.
        /// </summary>
        private readonly List<string> _receivedStrings = new List<string>();

        /// <summary>
        /// Holds the unterminated tail of received text between Add calls.
        /// </summary>
        private string _currentMessage = string.Empty;
        
        public event EventHandler<ResponseOkArgs> HandleResponse;
        public event EventHandler<ResponseNotOkArgs> HandleResponseNotOk;

        public ProductionJigProtocol(IParser parser)
        {
            _parser = parser;
        }

        public event EventHandler<ProtocolEventArgs> HandleEvent;

        public event EventHandler<Dictionary<string, object>> HandleCustomSettings;

        public event EventHandler<string> SendMessageRequested;

        public void PreSend(RalretraElement a)
        {
        }

        public void PostSend(RalretraElement a)
        {
        }

        public string Name()
        {
            return "ProductionJig";
        }

        public void Reset()
        {
        }

        public event EventHandler<byte[]> MessageReceived;
        
        public event EventHandler<ProtocolLogEventArgs> HandleLogEvent;

        public string RalretraStatusMessage()
        {
            return "System.DeviceInfo()";
        }

        /// <summary>
        /// Sends the status command and treats a missing or empty answer as no device present; on
        /// success it returns an empty list.
        /// </summary>
        public async Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> protocolItems,
            CancellationToken cancel)
        {
            var answer = await device.SendAsync(RalretraStatusMessage(), cancel);
            if (answer is NoRalretraElement || answer.IsEmpty)
            {
                throw new JalveLorException("No device detected.");
            }

            return new List<string>();
        }

        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            _activeRalretraElement = ralretraElement;
            // Replies are matched through _activeRalretraElement, so the transaction id is always
            // 0.
            transactionId = 0;
            // Example: family "Bat", command "Set", an Ascii argument "a b" and a UInt8 argument 5
            // become Bat.Set "a b" 5 followed by "\r\n".
            string msg = ralretraElement.Family + "." + ralretraElement.Command;
            foreach (var arg in ralretraElement.InParameters.Values)
            {
                switch (arg.Type.SimpleType)
                {
                    case RalretraSimpleType.Ascii:
                        // The quotes keep a value that contains spaces together as one argument.
                        msg += " \"" + arg.ValueAsString + "\"";
                        break;
                    case RalretraSimpleType.ByteArray:
                        msg += " \"" + Encoding.Latin1.GetString(arg.ValueAsByteArray) + "\"";
                        break;
                    case RalretraSimpleType.Bool:
                        // Bools go out as the digits 1 and 0.
                        msg += arg.ValueAsBool ? " 1" : " 0";
                        break;

                    // A RoboticsVersion is two bytes on the wire, so it goes through the UInt16
                    // accessor.
                    case RalretraSimpleType.RoboticsVersion:
                    case RalretraSimpleType.UInt16:
                        msg += " " + arg.ValueAsUInt16;
                        break;
                    case RalretraSimpleType.UInt8:
                        msg += " " + arg.ValueAsUInt8;
                        break;
                    case RalretraSimpleType.UnixTime:
                    case RalretraSimpleType.UInt32:
                        msg += " " + arg.ValueAsUInt32;
                        break;
                    case RalretraSimpleType.UInt64:
                        msg += " " + arg.ValueAsUInt64;
                        break;
                    case RalretraSimpleType.Int8:
                        msg += " " + arg.ValueAsInt8;
                        break;
                    case RalretraSimpleType.Int16:
                        msg += " " + arg.ValueAsInt16;
                        break;
                    case RalretraSimpleType.Int32:
                        msg += " " + arg.ValueAsInt32;
                        break;
                    case RalretraSimpleType.Int64:
                        msg += " " + arg.ValueAsInt64;
                        break;
                    default:
                        // A type with no case here aborts the whole request before anything is
                        // sent.
                        throw new ArgumentOutOfRangeException(nameof(arg.Type), arg.Type, null);
                }
            }

            msg += End;

            // Latin1 keeps each character of a byte array argument as its own byte.
            return Encoding.Latin1.GetBytes(msg);
        }

        /// <summary>
        /// The payload is decoded to text, split into tokens, and the tokens are assigned in order
        /// to the element's out parameters. Example: the text 12 "a b" 1 gives the tokens 12, a b
        /// and 1.
        /// </summary>
        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            if (ralretraElement is NoRalretraElement)
            {
                return;
            }

            var response = ByteArrayToString(payload);
            var responseValues = SplitResponseString(response);
            var cnt = 0;
            foreach (var arg in ralretraElement.OutParameters.Values)
            {
                // A parameter with no token left is logged and keeps its previous value; extra
                // tokens are ignored.
                if (responseValues.Count == 0 || cnt >= responseValues.Count)
                {
                    _logger.Warn("Ralretra argument ({0}) was not part of the response: {1}", arg.Name,
                        ByteArrayToString(payload));
                    continue;
                }

                switch (arg.Type.SimpleType)
                {
                    case RalretraSimpleType.Ascii:
                        arg.Value = responseValues[cnt++];
                        break;
                    case RalretraSimpleType.ByteArray:
                        // Stores the ASCII bytes of the token text.
                        arg.Value = StringToByteArray(responseValues[cnt++]);
                        break;
                    case RalretraSimpleType.Bool:
                        // Non-numeric text such as "true" makes uint.Parse throw. Inside Add, that
                        // surfaces as a JalveLorException.
                        arg.Value = uint.Parse(responseValues[cnt++]) != 0;
                        break;
                    case RalretraSimpleType.UInt16:
                    case RalretraSimpleType.UInt32:
                    case RalretraSimpleType.UnixTime:
                    case RalretraSimpleType.RoboticsVersion:
                    case RalretraSimpleType.UInt8:
                        // Unsigned types up to 32 bits are stored as uint, and signed types up to
                        // 32 bits below are stored as int; the 64-bit types use ulong and long.
                        arg.Value = uint.Parse(responseValues[cnt++]);
                        break;
                    case RalretraSimpleType.UInt64:
                        arg.Value = ulong.Parse(responseValues[cnt++]);
                        break;
                    case RalretraSimpleType.Int8:
                    case RalretraSimpleType.Int16:
                    case RalretraSimpleType.Int32:
                        arg.Value = int.Parse(responseValues[cnt++]);
                        break;
                    case RalretraSimpleType.Int64:
                        arg.Value = long.Parse(responseValues[cnt++]);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(arg.Type), arg.Type, null);
                }
            }
        }

        /// <summary>
        /// Bytes may arrive split at any point. Only complete "\r\n"-terminated lines are
        /// processed, and the remainder is kept for the next call. The pendingRequest parameter is
        /// not used; replies go to the element from the last RalretraElementToByteArray.
        /// </summary>
        public void Add(byte[] data, RalretraElement pendingRequest)
        {
            var stringData = ByteArrayToString(data);
            try
            {
                _logger.Info("StringData: " + stringData);
                _currentMessage += stringData;

                var found_messages = new List<string>();
                // Example: _currentMessage "OK\r\nEV" yields the line "OK" and leaves "EV" for the
                // next call.
                var idx = _currentMessage.IndexOf(End, StringComparison.Ordinal);
                while (idx >= 0)
                {
                    var message = _currentMessage.Substring(0, idx);
                    found_messages.Add(message);
                    // Removes the line together with its terminator, so the next search starts at
                    // the following line.
                    _currentMessage = _currentMessage.Remove(0, idx + End.Length);
                    idx = _currentMessage.IndexOf(End, StringComparison.Ordinal);
                }

                // Lines are split out first and handled afterwards. A failure in one line's
                // handling does not skip the remaining lines of this chunk; the first failure is
                // thrown once they are handled.
                ExceptionDispatchInfo failure = null;
                foreach (var message in found_messages)
                {
                    try
                    {
                        CheckResponse(message);
                    }
                    catch (Exception e)
                    {
                        // Keeps only the first exception; later failures are dropped.
                        failure ??= ExceptionDispatchInfo.Capture(e);
                    }
                }
                // Throw rethrows with the original stack trace, and the outer catch then wraps it.
                failure?.Throw();
            }
            catch (Exception e)
            {
                // Any parse or handler exception is wrapped. A closing line has already cleared
                // _receivedStrings, so no text of this response prefixes the next one.
                throw new JalveLorException("Failed to parse '" + stringData + "', reason: " + e.Message, e);
            }
        }

        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            // A case-sensitive exact comparison, whereas ParseRequest looks up events without
            // regard to case.
            return eventId == element.Family + "." + element.Command;
        }

        public void ElementFromTransactionId(Func<int, RalretraElement> callback)
        {
        }

        public void DeviceDisconnected()
        {
        }

        public void FirmwareUpdateWillBegin()
        {
        }

        public void FirmwareUpdateDidEnd()
        {
        }

        protected void FireHandleEvent(ProtocolEventArgs e)
        {
            HandleEvent?.Invoke(this, e);
        }

        protected virtual void FireHandleResponse(ResponseOkArgs e)
        {
            HandleResponse?.Invoke(this, e);
        }

        protected virtual void FireHandleResponseNotOk(ResponseNotOkArgs e)
        {
            HandleResponseNotOk?.Invoke(this, e);
        }

        protected virtual void FireMessageReceived(byte[] e)
        {
            MessageReceived?.Invoke(this, e);
        }

        private static string ByteArrayToString(byte[] payload)
        {
            // Decodes with the platform default encoding.
            return Encoding.Default.GetString(payload);
        }

        private byte[] StringToByteArray(string s)
        {
            // Encoding.ASCII replaces any non-ASCII character with '?'.
            return Encoding.ASCII.GetBytes(s);
        }

        private List<string> SplitResponseString(string stringData)
        {
            // Each token is either a quoted span of at least one character or a run of non-space
            // characters, and surrounding quotes are trimmed. Example: 5 "a b" x gives 5, a b and
            // x.
            return Regex.Matches(stringData, @"[\""].+?[\""]|[^ ]+")
                .Select(m => m.Value.Trim('"')).ToList();
        }

        private RalretraElement ParseRequest(string response)
        {
            // With no parser the event is still raised, but with a null Element.
            if (_parser == null)
                return null;

            // Group 1 is the leading "Family.Command" name, and group 2 is the rest of the line
            // with its arguments.
            var match = Regex.Match(response, @"^([a-zA-Z0-9]+\.[a-zA-Z0-9]+)\s*(.*)");
            if (!match.Success)
            {
                return null;
            }

            // Takes the first event in the loaded model whose FamilyAndCommand matches, ignoring
            // case.
            var request = _parser.LoadedModel.Events.FirstOrDefault(e =>
                string.Compare(e.FamilyAndCommand, match.Groups[1].Value, true) == 0);

            if (request == null || request is NoRalretraElement)
            {
                return null;
            }

            var paramIdx = 0;
            // Each token is a quoted string, a run of digits, or an alphanumeric word, taken in
            // the order the text gives them.
            foreach (Match p in Regex.Matches(match.Groups[2].Value, "\"[^\"]+\"|[\\d]+|[a-zA-Z0-9]+"))
            {
                if (paramIdx >= request.OutParameters.Count)
                {
                    _logger?.Warn("Event " + request.FamilyAndCommand + " sent too many arguments");
                    break;
                }

                // Tokens are assigned by position, following the order of OutParameters.
                var outParam = request.OutParameters.ElementAt(paramIdx++);

                switch (outParam.Value.Type.SimpleType)
                {
                    case RalretraSimpleType.Ascii:
                        outParam.Value.Value = p.Value.Trim('"');
                        break;
                    case RalretraSimpleType.Bool:
                        // bool.TryParse accepts True or False in any case, and any integer is also
                        // accepted, with nonzero meaning true.
                        if (bool.TryParse(p.Value, out var bResult))
                        {
                            outParam.Value.Value = bResult;
                        }
                        else if (int.TryParse(p.Value, out var iResult))
                        {
                            outParam.Value.Value = (iResult != 0);
                        }
                        else
                        {
                            _logger?.Warn($"Could'nt parse event {request.FamilyAndCommand}'s parameter {outParam.Key}. Expected 0,1,True or False, got '{p.Value}'");
                        }
                        break;
                    case RalretraSimpleType.UInt8:
                    case RalretraSimpleType.UInt16:
                    case RalretraSimpleType.UInt32:
                        // A token that is not a valid number throws here. CheckResponse catches
                        // and logs the exception, and no event is raised.
                        outParam.Value.Value = uint.Parse(p.Value);
                        break;
                    case RalretraSimpleType.UInt64:
                        outParam.Value.Value = ulong.Parse(p.Value);
                        break;
                    case RalretraSimpleType.Int8:
                    case RalretraSimpleType.Int16:
                    case RalretraSimpleType.Int32:
                        outParam.Value.Value = int.Parse(p.Value);
                        break;
                    case RalretraSimpleType.Int64:
                        outParam.Value.Value = long.Parse(p.Value);
                        break;
                    default:
                        // Types without a case, such as Ascii's neighbours ByteArray, UnixTime and
                        // RoboticsVersion, are logged and left unset, but the token still uses up
                        // this parameter's position.
                        _logger?.Warn(
                            $"Could'nt parse event {request.FamilyAndCommand}'s parameter {outParam.Key}. Data type '{outParam.Value.Type.Name}' is not supported.");
                        break;
                }
            }

            return request;
        }

        /// <summary>
        /// Every line is appended first, so when an OK or ERROR line arrives it is the last entry
        /// in the joined text.
        /// </summary>
        private void CheckResponse(string response)
        {
            _logger.Info("CheckResponse: " + response);
            _receivedStrings.Add(response);
            if (response == Ok)
            {
                var fullmessage = string.Join(" ", _receivedStrings);
                _receivedStrings.Clear();
                // Cuts the closing word off the joined text. Example: lines "12", "abc" and "OK"
                // join to "12 abc OK" and become "12 abc"; a lone "OK" becomes an empty string.
                fullmessage = fullmessage.Remove(fullmessage.Length - response.Length, response.Length).Trim();
                // If no request has been sent yet, _activeRalretraElement is null, and this dereference
                // throws.
                ByteArrayToRalretraElement(_activeRalretraElement, StringToByteArray(fullmessage));
                FireHandleResponse(new ResponseOkArgs
                {
                    Element = _activeRalretraElement,
                    RawMessage = StringToByteArray(fullmessage)
                });
            }
            else if (response == Error)
            {
                var fullmessage = string.Join(" ", _receivedStrings);
                _receivedStrings.Clear();
                // The closing ERROR is stripped in the same way, and the lines before it become
                // RawMessage.
                fullmessage = fullmessage.Remove(fullmessage.Length - response.Length, response.Length).Trim();

                // The error text is always the fixed word "Error"; any detail the device sent is
                // only in RawMessage.
                FireHandleResponseNotOk(new ResponseNotOkArgs
                {
                    Element = _activeRalretraElement,
                    Error = "Error",
                    RawMessage = StringToByteArray(fullmessage)
                });
            }
            else if (response.StartsWith(Event))
            {
                // Replace removes every occurrence of "EVENT" in the line, not just the prefix.
                // Example: "EVENT Bat.Low 1" becomes "Bat.Low 1".
                var message = response.Replace(Event, "").Trim(' ', '\r', '\n');
                _logger.Debug("Event received: " + message);
                try
                {
                    RalretraElement eventRequest = ParseRequest(message);
                    FireHandleEvent(new ProtocolEventArgs
                    {
                        Message = StringToByteArray(message),
                        MessageType = message,
                        Payload = StringToByteArray(message),
                        Element = eventRequest
                    });
                }
                catch (Exception e)
                {
                    _logger?.Error("Failed to handle event " + message + ": " + e.Message);
                }
                
                // Only the event line is dropped; reply lines of a pending response stay.
                _receivedStrings.RemoveAt(_receivedStrings.Count - 1);
            }
        }
    }
}
