/*
 * Encodes requests as space-separated ASCII text lines ending in CRLF, and decodes the device's
 * text replies into the output parameters of that same request. RalretraElementToByteArray
 * remembers the element it encodes, and every later reply is credited to that element. Add splits
 * incoming chunks into whole lines. CheckResponse gathers lines until an OK or ERROR line closes
 * the reply. On OK, the gathered text is split into tokens and parsed in out-parameter order
 * before HandleResponse fires. The encoder therefore has to run before a reply can be tied to an
 * element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

#pragma warning disable CS0067

namespace JalveLor.Protocols.EvmenexProtocol
{
    public class Headphones : IProtocol

    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<ResponseOkArgs>? HandleResponse;
        public event EventHandler<ResponseNotOkArgs>? HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs>? HandleEvent;
        public event EventHandler<Dictionary<string, object>>? HandleCustomSettings;
        public event EventHandler<string>? SendMessageRequested;
        public event EventHandler<byte[]>? MessageReceived;
        public event EventHandler<ProtocolLogEventArgs>? HandleLogEvent;


        /// <summary>
        /// End marks the end of each outgoing command and is also where incoming text is split into
        /// lines; Ok and Error are whole lines that close a reply.
        /// </summary>
        private const string End = "\r\n";
        private const string Ok = "OK";
        private const string Error = "ERROR";

        /// <summary>
        /// Element whose reply is awaited; only RalretraElementToByteArray sets it, and
        /// CheckResponse reads it when a reply closes, so it is null until the first request is
        /// encoded.
        /// </summary>
        private RalretraElement _activeRalretraElement = null!;

        /// <summary>
        /// Lines of the reply in progress, including its closing OK or ERROR line; cleared once a
        /// reply closes.
        /// </summary>
        private readonly List<string> _receivedStrings = new List<string>();

        /// <summary>
        /// Text received after the last CRLF, kept across Add calls so that a line split between
        /// two chunks is joined before it is handled.
        /// </summary>
        private string _currentMessage = string.Empty;


        public string Name()
        {
            return "Evmenex";
        }

        public void PreSend(RalretraElement element)
        {
        }

        public void PostSend(RalretraElement element)
        {
        }

        public void Reset()
        {
        }

        public string RalretraStatusMessage()
        {
            return "ConnectionStatus.Version()";
        }

        /// <summary>
        /// Asks the caller to send one command after connecting; nothing is awaited here.
        /// </summary>
        public Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> protocolItems, CancellationToken cancel)
        {
            return Task.FromResult(new List<string>() { "Machine.Mode()" });
        }

        /// <summary>
        /// Builds the command text as msgType followed by one space-separated token per input
        /// parameter, in dictionary order. For example, msgType SET with an Ascii value abc and a
        /// UInt8 value 5 gives SET "abc" 5 followed by CRLF. A type without a case throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            _activeRalretraElement = ralretraElement;
            transactionId = 0; // use default
            string result = ralretraElement.Protocol["msgType"];

            foreach (RalretraArgument arg in ralretraElement.InParameters.Values)
            {
                switch (arg.Type.SimpleType)
                {
                    case RalretraSimpleType.Ascii:
                    {
                        result = result + " " + '\"' + arg.ValueAsString + '\"';
                        break;
                    }

                    case RalretraSimpleType.ByteArray:
                    {
                        // The bytes are turned into text with the default encoding and then quoted
                        // like an Ascii value.
                        result = result + " " + '\"' + ByteArrayToString(arg.ValueAsByteArray) + '\"';
                        break;
                    }

                    case RalretraSimpleType.Bool:
                        // Booleans go out as the digits 1 or 0.
                        result = arg.ValueAsBool ? result + " 1" : result + " 0";
                        break;
                    
                    case RalretraSimpleType.UInt8:
                        result = result + " " + arg.ValueAsUInt8.ToString();
                        break;

                    case RalretraSimpleType.UInt16:
                        result = result + " " + arg.ValueAsUInt16.ToString();
                        break;

                    case RalretraSimpleType.UInt32:
                        result = result + " " + arg.ValueAsUInt32.ToString();
                        break;

                    case RalretraSimpleType.UInt64:
                        result = result + " " + arg.ValueAsUInt64.ToString();
                        break;

                    case RalretraSimpleType.Int8:
                        result = result + " " + arg.ValueAsInt8.ToString();
                        break;

                    case RalretraSimpleType.Int16:
                        result = result + " " + arg.ValueAsInt16.ToString();
                        break;

                    case RalretraSimpleType.Int32:
                        result = result + " " + arg.ValueAsInt32.ToString();
                        break;

                    case RalretraSimpleType.Int64:
                        result = result + " " + arg.ValueAsInt64.ToString();
                        break;
                    
                    // UnixTime and RoboticsVersion are sent as plain unsigned numbers.
                    case RalretraSimpleType.UnixTime:
                        result = result + " " + arg.ValueAsUInt32.ToString();
                        break;

                    case RalretraSimpleType.RoboticsVersion:
                        result = result + " " + arg.ValueAsUInt16.ToString();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(arg.Type), arg.Type, null);
                }
            }

            result += End;

            // The whole line, terminator included, is encoded as ASCII, so any character outside
            // ASCII is sent as '?'.
            return StringToByteArray(result);
        }

        /// <summary>
        /// Fills output parameters from reply text, with each parameter taking the next token in
        /// order. If there are fewer tokens than parameters, the list indexer throws; a token that
        /// is not a number makes Parse throw FormatException. Bool is true for any nonzero number.
        /// The narrower integer types are stored as uint or int rather than at their own width.
        /// </summary>
        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            // Check for NoRalretraElement
            if (ralretraElement is NoRalretraElement) return;

            var stringData = ByteArrayToString(payload);

            List<string> resultList = SplitResponseString(stringData);


            int index = 0;
            foreach (RalretraArgument outParameter in ralretraElement.OutParameters.Values)
            {
                switch (outParameter.Type.SimpleType)
                {
                    case RalretraSimpleType.Ascii:
                        outParameter.Value = resultList[index++];
                        break;

                    case RalretraSimpleType.ByteArray:
                        outParameter.Value = StringToByteArray(resultList[index++]);
                        break;

                    case RalretraSimpleType.Bool:
                        outParameter.Value = uint.Parse(resultList[index++]) != 0;
                        break;
                    
                    case RalretraSimpleType.UInt8:
                    case RalretraSimpleType.UInt16:
                    case RalretraSimpleType.UInt32:
                    case RalretraSimpleType.UnixTime:
                    case RalretraSimpleType.RoboticsVersion:
                        outParameter.Value = uint.Parse(resultList[index++]);
                        break;

                    case RalretraSimpleType.UInt64:
                        outParameter.Value = ulong.Parse(resultList[index++]);
                        break;

                    case RalretraSimpleType.Int8:
                    case RalretraSimpleType.Int16:
                    case RalretraSimpleType.Int32:
                        outParameter.Value = int.Parse(resultList[index++]);
                        break;

                    case RalretraSimpleType.Int64:
                        outParameter.Value = long.Parse(resultList[index++]);
                        break;
                    

                    default:
                        throw new ArgumentOutOfRangeException(nameof(outParameter.Type), outParameter.Type, null);
                }
            }
        }

        public void Add(byte[] data, RalretraElement pendingRequest)
        {
            string newStringData = ByteArrayToString(data);
            _logger.Info("StringData: " + newStringData);
            _currentMessage += newStringData;

            List<string> messageList = new List<string>();
            int index = _currentMessage.IndexOf(End, StringComparison.Ordinal);
            while (index >= 0)
            {
                var reply = _currentMessage.Substring(0, index);
                messageList.Add(reply);

                // Removing the line together with its two-character terminator makes the next
                // search start at the following line.
                _currentMessage = _currentMessage.Remove(0, index + End.Length);
                index = _currentMessage.IndexOf(End, StringComparison.Ordinal);

            }

            foreach (var message in messageList)
            {
                CheckResponse(message);

            }
        }

        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            return false;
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

        /// <summary>
        /// Decodes with the platform default encoding, whereas StringToByteArray encodes with
        /// ASCII.
        /// </summary>
        private static string ByteArrayToString(byte[] payload)
        {
            return System.Text.Encoding.Default.GetString(payload);
        }

        private byte[] StringToByteArray(string s)
        {
            return System.Text.Encoding.ASCII.GetBytes(s);
        }
        /// <summary>
        /// Splits reply text into tokens. A quoted run with at least one character inside stays one
        /// token even if it holds spaces; otherwise each run of non-space characters is a token.
        /// Surrounding quotes are then trimmed, so 42 "hi there" 7 gives 42, hi there and 7.
        /// </summary>
        private List<string> SplitResponseString(string stringData)
        {
            var mc = Regex.Matches(stringData, @"[\""].+?[\""]|[^ ]+");
            return mc.Cast<Match>().Select(m => m.Value.Trim('"')).ToList();
        }
        
        private void CheckResponse(string response)
        {
            _logger.Info("CheckResponse: " + response);
            // Only need to treat one string for now. (error)
            _receivedStrings.Add(response);
            if (response == Ok)
            {
                // On OK, the text is parsed into the active element's output parameters and
                // HandleResponse then fires with the same text as the raw message. The lines are
                // cleared only after both steps, so if parsing throws, the lines stay buffered.
                var resultString = string.Join( " ",  _receivedStrings );
                // Remove last recieved TERMINATION item.
                resultString = resultString.Remove(resultString.Length - response.Length, response.Length).Trim();
                ByteArrayToRalretraElement(_activeRalretraElement, StringToByteArray(resultString));
                FireHandleResponse(new ResponseOkArgs()
                {
                    Element = _activeRalretraElement,
                    RawMessage = StringToByteArray(resultString)
                });
                _receivedStrings.Clear();
            }
            // On ERROR no output parameters are set, and HandleResponseNotOk carries the lines
            // that came before the ERROR line.
            if (response == Error)
            {
                var resultString = string.Join( " ",  _receivedStrings );
                // Remove last recieved TERMINATION item.
                resultString = resultString.Remove(resultString.Length - response.Length, response.Length).Trim();
                FireHandleResponseNotOk(new ResponseNotOkArgs()
                {
                    Element = _activeRalretraElement,
                    Error = "Error",
                    RawMessage = StringToByteArray(resultString)
                });
                _receivedStrings.Clear();
            }
        }
    }
}
