/*
 * Encodes RALRETRA commands and attributes into framed byte messages and decodes framed bytes
 * coming back into the same elements. Outgoing elements go through RalretraElementToByteArray,
 * which encodes the in-parameters, picks a header form from the numeric message type and wraps the
 * result with type bytes, a length byte, a CRC-8 and 0x02/0x03 start and end bytes. Incoming bytes
 * go through Add into a MessageFinder, whose two events pass each frame to MessageReceived and to
 * ParseMessage. ParseMessage checks the CRC, strips the header and raises a response, NAK or event
 * notification. Each response is decoded into the element encoded most recently, so only one
 * request can be outstanding at a time. InitAsync loads the parser's models and checks that the
 * device answers a status probe.
 */
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using NLog;

namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// Frames outgoing commands and attributes into mower protocol messages and parses incoming
    /// frames back into RALRETRA elements. It keeps one outstanding request in _activeRalretraElement, so
    /// each response is decoded against whatever element was encoded last.
    /// </summary>
    public class SelteDor : IAsyncProtocol
    {
        public const string ProtocolName = "Seltedor";
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Receives every byte given to Add; its two events are the only way incoming frames reach
        /// this class.
        /// </summary>
        private readonly MessageFinder _messageFinder = new();
        /// <summary>
        /// Optional. When it is null, InitAsync throws because the minimal model cannot be loaded,
        /// and log frames are formatted without a model.
        /// </summary>
        private readonly IParser? _parser;

        public SelteDor(IParser? parser = null)
        {
            // Frames with their header are stored and forwarded to MessageReceived, while
            // MessageFound drives ParseMessage.
            _messageFinder.MessageFound += MessageFinderOnMessageFound;
            _messageFinder.MessageFoundWithHeader += MessageFinderOnMessageFoundWithHeader;
            _parser = parser;
        }

        /// <summary>
        /// Transaction id placed in the header of message types above 0x7f; it advances once per
        /// such message and wraps from 255 back to 0.
        /// </summary>
        private byte _transactionId;
        /// <summary>
        /// Result code of the last parsed frame, written by PayloadFromMessage through its out
        /// parameter.
        /// </summary>
        private ResultCodes _latestResultCode = ResultCodes.Unknown;
        private RalretraElement? _activeRalretraElement;
        /// <summary>
        /// Reset to zero on disconnect and before a firmware update.
        /// </summary>
        private byte _packetId;
        /// <summary>
        /// Copy of the latest frame with its header, attached as RawMessage to response
        /// notifications. It is copied so that later changes to the list the finder passed in do
        /// not alter it.
        /// </summary>
        private List<byte> _rawMessageWithHeader = new();

        /// <summary>
        /// Headerless frame: 0x02, message type, payload length byte, payload, CRC-8, 0x03. Used
        /// for message types up to 0x7f, which need only one type byte.
        /// </summary>
        public List<byte> CreateMessage(NoTransportHeader _, byte[] payload, int messageType)
        {
            var buffer = new List<byte>();
            AddPayloadToBuffer(messageType, payload.ToList(), buffer);
            AddCrcStartEndToBuffer(buffer);
            return buffer;
        }

        public List<byte> CreateMessage(TransportHeader transportHeader, byte[] payload, int messageType)
        {
            var buffer = new List<byte>();
            // This sum is written into the header. For example, type 0x120 (two type bytes) with a
            // 3-byte payload gives 1+2+1+3+1+1 = 9, written low byte first as 0x09 0x00.
            var lenght = (ushort)(1 + MessageTypeSize(messageType) + 1 + payload.Length + 1 + 1);
            buffer.Add(transportHeader.ProtocolId);
            buffer.Add((byte)(lenght & 0xFF));
            buffer.Add((byte)(lenght >> 8));
            buffer.Add(transportHeader.TransactionId);
            // The type bytes, length byte and payload follow the four header bytes.
            AddPayloadToBuffer(messageType, payload.ToList(), buffer);
            AddCrcStartEndToBuffer(buffer);
            return buffer;
        }

        public List<byte> CreateMessage(TransportHeaderWithConnectionId transportHeader, byte[] payload, int messageType)
        {
            var buffer = new List<byte>();
            // This is the same sum as the transaction-id form plus 8 for the two four-byte
            // connection ids written below. Both ids and the length go out low byte first.
            var lenght = (ushort)(1 + 8 + MessageTypeSize(messageType) + 1 + payload.Length + 1 + 1);
            buffer.Add(transportHeader.ProtocolId);
            buffer.Add((byte)(lenght & 0xFF));
            buffer.Add((byte)(lenght >> 8));
            buffer.Add((byte)(transportHeader.ConnectionId1 & 0xFF));
            buffer.Add((byte)(transportHeader.ConnectionId1 >> 8));
            buffer.Add((byte)(transportHeader.ConnectionId1 >> 16));
            buffer.Add((byte)(transportHeader.ConnectionId1 >> 24));
            buffer.Add((byte)(transportHeader.ConnectionId2 & 0xFF));
            buffer.Add((byte)(transportHeader.ConnectionId2 >> 8));
            buffer.Add((byte)(transportHeader.ConnectionId2 >> 16));
            buffer.Add((byte)(transportHeader.ConnectionId2 >> 24));
            buffer.Add(transportHeader.TransactionId);


            AddPayloadToBuffer(messageType, payload.ToList(), buffer);
            AddCrcStartEndToBuffer(buffer);
            return buffer;
        }

        /// <summary>
        /// Fills the element's out-parameters from a response payload in declaration order, each
        /// one reading from a running index through UpdateParameters.
        /// </summary>
        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            if (ralretraElement is NoRalretraElement)
            {
                return;
            }

            var dataIndex = 0;

            // An empty payload leaves every out-parameter as it was, including cmdResult and
            // result.
            if (dataIndex >= payload.Length) return;
            foreach (var parameter in ralretraElement.OutParameters.Values)
            {
                // Result parameters are not read from the payload. They take the element's
                // ResponseResult, so they consume no bytes and the index stays where it was.
                if (parameter.Name.Equals("cmdResult") || parameter.Name.Equals("result"))
                {
                    parameter.Value = (byte)ralretraElement.ResponseResult;
                }
                else
                {
                    // Running out of bytes stops decoding. Parameters already read keep their new
                    // values and the rest keep their old ones.
                    if (dataIndex >= payload.Length) //Not all payload is parsed
                    {
                        _logger.Warn("Response to short for RalretraElement:" + ralretraElement.ToStringWithParams);
                        return;
                    }

                    UpdateParameters(ref dataIndex, parameter, payload);
                }
            }
        }

        /// <summary>
        /// Decodes an attribute's parameters the same way as out-parameters, except that a failure
        /// on one parameter is logged and decoding continues with the next.
        /// </summary>
        public void ByteArrayToRalretraAttribute(RalretraAttribute ralretraAttribute, byte[] payload)
        {
            if (ralretraAttribute == null) return;
            var dataIndex = 0;

            // An empty payload leaves all parameters unchanged, byte arrays included.
            if (dataIndex >= payload.Length) return;
            foreach (var parameter in ralretraAttribute.Parameters.Values)
            {
                try
                {
                    if (dataIndex >= payload.Length) //Not all payload is parsed
                    {
                        // Trailing byte arrays may be absent from the payload; they become empty
                        // and later parameters are still visited. Any other type stops the decode
                        // here.
                        if (parameter.Type.SimpleType == RalretraSimpleType.ByteArray)
                        {
                            parameter.Value = Array.Empty<byte>();
                            continue;
                        }

                        _logger.Error("Response to short for RalretraAttribute: " + ralretraAttribute.Family + "." +
                                        ralretraAttribute.Name);
                        return;
                    }

                    UpdateParameters(ref dataIndex, parameter, payload);
                }
                catch (Exception e)
                {
                    // UpdateParameters advances the index only after a successful read, so the
                    // next parameter starts at the same offset the failed one tried.
                    _logger.Error($"{nameof(ByteArrayToRalretraAttribute)}: Could not parse parameter: {parameter.Name} in {ralretraAttribute.Family}.{ralretraAttribute.Name}");
                    _logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Reads one value of the parameter's simple type at dataIndex and advances the index by
        /// the bytes used. Numeric values are read with BitConverter in the host's byte order.
        /// </summary>
        private void UpdateParameters(ref int dataIndex, RalretraArgument ralretraParameter, byte[] payload)
        {
            switch (ralretraParameter.Type.SimpleType)
            {
                case RalretraSimpleType.Ascii:
                    // Length 0 or -1 means the field ends at its first 0 byte; a positive length
                    // caps the read at that many bytes. Each byte becomes one char, so bytes above
                    // 0x7F map to the matching Latin-1 code point.
                    var stringValue = GetNullTerminatedStringFromBuffer(payload, dataIndex, ralretraParameter.Length);
                    ralretraParameter.Value = stringValue;
                    // Fixed-length ASCII fields advance by the full field length. Variable ones
                    // advance by the decoded string length and its 0 terminator.
                    if (ralretraParameter.Length > 0)
                    {
                        dataIndex += ralretraParameter.Length;
                    }
                    else
                    {
                        // For example, 'ABC' followed by a 0 byte moves the index 4 places.
                        dataIndex += stringValue.Length + 1;
                    }

                    break;
                case RalretraSimpleType.ByteArray:
                    // Length 0 takes everything from dataIndex to the end of the payload. The
                    // index advances by the bytes actually copied, which can be fewer than Length
                    // near the end.
                    var array = GetByteArrayFromBuffer(payload, dataIndex, ralretraParameter.Length);
                    ralretraParameter.Value = array;
                    dataIndex += array.Length;
                    break;
                case RalretraSimpleType.Bool:
                case RalretraSimpleType.UInt8:
                    // Bool shares the single-byte read, so the stored value is the raw byte rather
                    // than a converted bool.
                    ralretraParameter.Value = payload[dataIndex];
                    dataIndex += 1;
                    break;
                case RalretraSimpleType.UInt16:
                    ralretraParameter.Value = BitConverter.ToUInt16(payload.ToArray(), dataIndex);
                    dataIndex += 2;
                    break;
                case RalretraSimpleType.RoboticsVersion:
                    // Handled as a plain two-byte unsigned value.
                    ralretraParameter.Value = BitConverter.ToUInt16(payload.ToArray(), dataIndex);
                    dataIndex += 2;
                    break;
                case RalretraSimpleType.UInt32:
                    ralretraParameter.Value = BitConverter.ToUInt32(payload.ToArray(), dataIndex);
                    dataIndex += 4;
                    break;
                case RalretraSimpleType.UnixTime:
                    // Stored as the raw 32-bit count; no conversion to a date happens here.
                    ralretraParameter.Value = BitConverter.ToUInt32(payload.ToArray(), dataIndex);
                    dataIndex += 4;
                    break;
                case RalretraSimpleType.UInt64:
                    ralretraParameter.Value = BitConverter.ToUInt64(payload.ToArray(), dataIndex);
                    dataIndex += 8;
                    break;
                case RalretraSimpleType.Int8:
                    // The cast reinterprets the byte, so 0xFF becomes -1.
                    ralretraParameter.Value = (sbyte)payload[dataIndex];
                    dataIndex += 1;
                    break;

                case RalretraSimpleType.Int16:
                    ralretraParameter.Value = BitConverter.ToInt16(payload.ToArray(), dataIndex);
                    dataIndex += 2;
                    break;
                case RalretraSimpleType.Int32:
                    ralretraParameter.Value = BitConverter.ToInt32(payload.ToArray(), dataIndex);
                    dataIndex += 4;
                    break;
                case RalretraSimpleType.Int64:
                    ralretraParameter.Value = BitConverter.ToInt64(payload.ToArray(), dataIndex);
                    dataIndex += 8;
                    break;
                case RalretraSimpleType.UCS2:
                    // The byte length comes from GetInternalLength rather than Length, and the
                    // index advances by that full length whatever text is decoded.
                    var length = ralretraParameter.GetInternalLength();
                    ralretraParameter.Value = Ucs2Converter.ByteArrayToUCS2String(payload, dataIndex, length);
                    dataIndex += length;
                    break;
                default:
                    // Unknown types throw. ByteArrayToRalretraAttribute logs and skips them;
                    // during response parsing the exception lands in ParseMessage's catch or in
                    // MessageFinderOnMessageFound's.
                    throw new ArgumentOutOfRangeException(nameof(ralretraParameter.Type), ralretraParameter.Type, null);
            }
        }

        public string Name()
        {
            return ProtocolName;
        }

        public void Reset()
        {
            // Drops whatever the finder holds; the transaction id and active element are kept.
            _messageFinder.Reset();
        }

        /// <summary>
        /// Exceptions from parsing are logged and swallowed so that they do not propagate back into
        /// MessageFinder.
        /// </summary>
        private void MessageFinderOnMessageFound(object? sender, List<byte> bytes)
        {
            try
            {
                ParseMessage(bytes);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        private void MessageFinderOnMessageFoundWithHeader(object? sender, List<byte> bytes)
        {
            // Stores a copy for ParseMessage to attach as RawMessage, then raises MessageReceived;
            // exceptions from subscribers are logged and not rethrown.
            _rawMessageWithHeader = new List<byte>(bytes);
            try
            {
                FireMessageReceived(bytes.ToArray());
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
            }
        }

        public string RalretraStatusMessage()
        {
            // Returned as text, which InitAsync passes to device.SendAsync as its probe.
            return "StatusCommands.GetCurrentStatusKeepAlive()";
        }

        /// <summary>
        /// Loads the built-in Minimal model and probes the device with the status command. It then
        /// replaces the model with one taken from user definitions, from the device's version
        /// string or from the fallback name. The returned list is always empty.
        /// </summary>
        public async Task<List<string>> InitAsync(IAlleZo device, Dictionary<string,string> protocolItems, CancellationToken cancel)
        {
            _logger.Trace("SelteDor.InitAsync");
            var initCommands = new List<string>();
            // With no parser, minimal is null and the method throws below, so the later _parser!
            // uses only run when a parser is present.
            var minimal = _parser?.LoadModelFromJson( "Minimal", SeltedorRalretraDefinition.Minimal);
            if (minimal!=null)
            {
                _parser?.SetActiveModel(minimal);
            }
            else
            {
                IssuePublisher.Error("Failed to load minimal model, see log for details.");
                throw new NotSupportedException("Failed to load fixed model Minimal.");
            }

            var res = await device.SendAsync(RalretraStatusMessage(), cancel);

            // Any non-Ok answer aborts. The message says whether the device was connected but
            // rejected the probe or the send itself failed.
            if (res.ResponseResult != ResponseResult.Ok)
            {
                if (device.ConnectionStatus == AlleZoConnectionStatus.Connected)
                    throw new NotSupportedException("The current device does not support the seltedor protocol.");
                throw new NotSupportedException("Seltedor legacy InitAsync failed.");
            }

            // A configured default definition wins over querying the device.
            if (!string.IsNullOrWhiteSpace(_parser?.DefaultRalretraDefinition))
            {
                _parser.LoadUserDefinedDefinitions();
            }
            else
            {
                var versionString = await device.SendAsync("LinkManager.GetVersionString()", cancel);
                if (versionString.ResponseResult == ResponseResult.Ok && versionString.OutParameters.ContainsKey("versionString"))
                {
                    // The model named by the device's version string replaces Minimal.
                    var model = _parser?.LoadModelAsync(versionString.OutParameters["versionString"].ValueAsString,  cancel);
                    if (model != null)
                        _parser!.SetActiveModel(await model);
                }
                else
                {
                    // Without a usable version string, the model named seltedor_fallback is loaded
                    // instead.
                    var fallback = _parser?.LoadModelAsync("seltedor_fallback", cancel);
                    if (fallback != null)
                        _parser!.SetActiveModel(await fallback);
                    else
                    {
                        throw new NotSupportedException("No model could be set.");
                    }
                }
            }

            return initCommands;
        }

        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement,out int transactionId)
        {
            // The element is recorded as the outstanding request before anything else, so even an
            // element that fails to encode becomes the one responses are decoded into.
            // transactionId is always reported as 0.
            _activeRalretraElement = ralretraElement;
            transactionId = 0;
            var payload = AddPayload(ralretraElement);
            // The element's msgType text, hex with 0x or decimal, selects the header form and the
            // type bytes; without it, an empty array is returned.
            if (!ralretraElement.Protocol.TryGetValue("msgType", out var messageType) || string.IsNullOrWhiteSpace(messageType))
            {
                _logger.Warn("Message did not contain 'msgType'.");
                return Array.Empty<byte>();
            }
            var message = CreateMessageFromPayload(payload, messageType);
            if (_packetId == 0 && _activeRalretraElement.Family == "LinkManager" && _activeRalretraElement.Command == "IsPacketTypeSupported")
            {
                _packetId = 0;
            }
            return message.ToArray();
        }

        /// <summary>
        /// Encodes only the parameter bytes, with no type, length, CRC or framing. Raw attributes
        /// skip encoding and return their stored bytes as they are.
        /// </summary>
        public byte[] RalretraAttributeToByteArray(RalretraAttribute ralretraAttribute, bool includeIndex = true)
        {
            var raw = ralretraAttribute as RawRalretraAttribute;
            if (raw != null)
            {
                return raw.RawData;
            }

            return AddPayload(ralretraAttribute, includeIndex);
        }

        public void Add(byte[] bytes, RalretraElement element)
        {
            // The element argument is not used; bytes go to the finder exactly as in the
            // single-argument overload.
            _messageFinder.Add(bytes.ToList());
        }

        public void Add(byte[] bytes)
        {
            _messageFinder.Add(bytes.ToList());
        }

        public string GetRalretraElementId(RalretraElement element) => GetRalretraElementIdImpl(element);

        /// <summary>
        /// Compares numerically, so '0x7C' on the element matches the event id '124'.
        /// </summary>
        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            var evt = MessageTypeAsInt(element.Protocol["msgType"]);

            var id = MessageTypeAsInt(eventId);
            return evt == id;
        }

        /// <summary>
        /// No-op here; responses are decoded into the active element rather than looked up by
        /// transaction id.
        /// </summary>
        public void ElementFromTransactionId(Func<int, RalretraElement> callback)
        {
        }

        public void DeviceDisconnected()
        {
            // Resets the finder and the packet id; the active element and the transaction id carry
            // over to the next connection.
            _messageFinder.Reset();
            _packetId = 0;
        }

        public void FirmwareUpdateWillBegin()
        {
            // Only the packet id is reset; the finder keeps its bytes.
            _packetId = 0;
        }

        public void FirmwareUpdateDidEnd()
        {
        }

        /// <summary>
        /// PreSend and PostSend do nothing for this protocol.
        /// </summary>
        public void PreSend(RalretraElement _)
        {
        }

        public void PostSend(RalretraElement _)
        {
        }

        /// <summary>
        /// Builds the key used to pair elements. Connect uses link ids (newLinkId for a response,
        /// linkId for a request); other elements use the transaction id when it is nonzero,
        /// otherwise LinkId. Examples are 'Family.Command-t5' and 'LinkManager.Connect-3'.
        /// </summary>
        internal static string GetRalretraElementIdImpl(RalretraElement element)
        {
            if (element.FamilyAndCommand == "LinkManager.Connect")
            {
                if (element.EncodeAsType == RalretraElementType.Response)
                {
                    return $"{element.FamilyAndCommand}-{element.OutParameters["newLinkId"].ValueAsUInt32}";
                }
                else
                {
                    return $"{element.FamilyAndCommand}-{element.InParameters["linkId"].ValueAsUInt32}";
                }
            }

            if (element.TransactionId != 0)
            {
                return $"{element.FamilyAndCommand}-t{element.TransactionId}";
            }

            return $"{element.FamilyAndCommand}-{element.LinkId}";
        }

        /// <summary>
        /// Handles one frame from the finder: checks the CRC, picks the header from the first byte
        /// and extracts the data and result code, then reports either a response or an event.
        /// </summary>
        internal void ParseMessage(List<byte> bytes)
        {
            // The CRC is computed over the leading bytes and compared with the final byte. A
            // mismatch drops the frame with only a warning, so no response notification fires.
            var calcCrc = Checksum.CalcCrc8(bytes.ToArray(), 0, bytes.Count - 2);

            if (calcCrc != bytes.Last())
            {
                _logger.Warn($"Incorrect checksum. Expected: {calcCrc} Actual {bytes.Last()}");
                return;
            }

            var transportHeader = CreateTransportHeader(bytes);

            var responsePayload = new ResponsePayload();
            var payloadFromMessage = PayloadFromMessage(bytes, transportHeader, responsePayload, out _latestResultCode);
            // A non-Ok result marks the active element's Error, even when the frame turns out to
            // be an event.
            if (responsePayload.Result != ResultCodes.Ok && _activeRalretraElement != null)
            {
                _activeRalretraElement.Error = responsePayload.Result.ToString();
            }

            // Frames with an Empty result are not decoded or reported.
            if (_latestResultCode == ResultCodes.Empty)
            {
                return;
            }

            payloadFromMessage.RemoveAt(payloadFromMessage.Count - 1); //Remove CRC - Not always included
            var messageType = GetMessageType(bytes, transportHeader);
            var isResponse = IsResponse(bytes, transportHeader);
            // The clone is decoded too; below, it serves only as the request whose family and
            // command are compared.
            var requestRalretraElement = _activeRalretraElement?.CloneElement();
            if (requestRalretraElement != null)
                ByteArrayToRalretraElement(requestRalretraElement, payloadFromMessage.ToArray());

            if (isResponse)
            {
                // Message type 127 is treated as a NAK and goes to the not-OK branch even when the
                // result code is Ok.
                if (_latestResultCode == ResultCodes.Ok && messageType != 127)
                {
                    try
                    {
                        if (_activeRalretraElement == null)
                        {
                            _logger.Error("Active RALRETRA element was null.");
                            return;
                        }

                        ByteArrayToRalretraElement(_activeRalretraElement, payloadFromMessage.ToArray());
                        // If there was no clone, the live element stands in for the request.
                        requestRalretraElement ??= _activeRalretraElement;

                        if (_activeRalretraElement.Family == requestRalretraElement.Family
                            && _activeRalretraElement.Command == requestRalretraElement.Command)
                        {
                            // RawMessage is the latest header-bearing frame stored by
                            // MessageFinderOnMessageFoundWithHeader.
                            FireHandleResponse(new ResponseOkArgs() { Element = _activeRalretraElement, RawMessage = _rawMessageWithHeader.ToArray() });
                        }
                        else
                        {
                            _logger.Error("Response received but not for outstanding request: " + requestRalretraElement.FamilyAndCommand
                                + " received response: " + _activeRalretraElement.FamilyAndCommand);
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        // Decoding errors are reported as not-OK, with the exception's type name
                        // as the error text.
                        FireHandleResponseNotOk(new ResponseNotOkArgs()
                        {
                            Element = _activeRalretraElement, RawMessage = _rawMessageWithHeader.ToArray(), Error = e.GetType().ToString()
                        });
                    }
                }
                else
                {
                    if (messageType == 127)
                    {
                        FireHandleResponseNotOk(new ResponseNotOkArgs()
                        {
                            Element = _activeRalretraElement, RawMessage = _rawMessageWithHeader.ToArray(), Error = "NAK"
                        });
                    }
                    else
                    {
                        // Other result codes are reported by their enum name, for example
                        // 'Unknown'.
                        FireHandleResponseNotOk(new ResponseNotOkArgs()
                        {
                            Element = _activeRalretraElement, RawMessage = _rawMessageWithHeader.ToArray(), Error = _latestResultCode.ToString()
                        });
                    }
                }
            }
            else
            {
                // Type 124 frames carry UTF-8 text that is trimmed and parsed into a log event;
                // they are still raised as an ordinary event afterwards.
                if (messageType == 124)
                {
                    var str = System.Text.Encoding.UTF8.GetString([..payloadFromMessage], 0, payloadFromMessage.Count).Trim();
                    FireHandleLogEvent(SeltedorLogFormatter.Parse(str, _parser?.LoadedModel));
                }

                // Every non-response frame, log frames included, is raised with both the decoded
                // payload and the whole frame. MessageType is the decimal number, for example
                // '288' for 0x120.
                FireHandleEvent(new ProtocolEventArgs()
                {
                    Payload = payloadFromMessage.ToArray(),
                    Message = bytes.ToArray(),
                    MessageType = messageType.ToString()
                });
            }
        }

        protected virtual void FireHandleResponse(ResponseOkArgs e)
        {
            HandleResponse?.Invoke(this, e);
        }

        protected virtual void FireMessageReceived(byte[] e)
        {
            MessageReceived?.Invoke(this, e);
        }

        protected virtual void FireHandleEvent(ProtocolEventArgs args)
        {
            HandleEvent?.Invoke(this, args);
        }

        protected virtual void FireHandleResponseNotOk(ResponseNotOkArgs e)
        {
            HandleResponseNotOk?.Invoke(this, e);
        }

        public event EventHandler<ResponseOkArgs>? HandleResponse;

        public event EventHandler<ResponseNotOkArgs>? HandleResponseNotOk;

        public event EventHandler<ProtocolEventArgs>? HandleEvent;

       public event EventHandler<Dictionary<string, object>>? HandleCustomSettings;

        public event EventHandler<string>? SendMessageRequested;

        public event EventHandler<byte[]>? MessageReceived;

        public event EventHandler<ProtocolLogEventArgs>? HandleLogEvent;

        public bool IsAsyncEnabled { get { return false; } }

        protected virtual void FireSendMessageRequested(string e)
        {
            SendMessageRequested?.Invoke(this, e);
        }

        protected virtual void FireHandleLogEvent(ProtocolLogEventArgs e)
        {
            HandleLogEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Reads the type right after the header. If the first byte has bit 7 set, the type spans
        /// two bytes, so 0x81 0x20 gives 0x01 * 256 + 0x20 = 288; otherwise that single byte is the
        /// type. This reverses AddMessageType.
        /// </summary>
        private int GetMessageType(List<byte> payload, TransportHeader header)
        {
            int messageType;
            var index = header.HeaderSize();
            if ((payload[index] & 0x80) == 0x80)
            {
                messageType = (payload[index] & 0x7f) * 256 + payload[index + 1];
            }
            else
            {
                messageType = payload[index];
            }

            return messageType;
        }

        /// <summary>
        /// The response flag is bit 0 of the last message-type byte. So 0x81 0x21 is a response and
        /// 0x81 0x20 is not; single-byte 127 (0x7F) counts as a response and 124 (0x7C) does not.
        /// </summary>
        private bool IsResponse(List<byte> bytes, TransportHeader header)
        {
            bool response;
            var index = header.HeaderSize();
            if ((bytes[index] & 0x80) == 0x80)
            {
                response = (bytes[index + 1] & 0x1) == 0x1;
            }
            else
            {
                response = (bytes[index] & 0x1) == 0x1;
            }

            return response;
        }

        /// <summary>
        /// Copies everything after the header, including the trailing byte, and lets
        /// ResponsePayload split off the data and result code. The returned list is what
        /// ParseMessage trims and decodes.
        /// </summary>
        private List<byte> PayloadFromMessage(List<byte> bytes, TransportHeader header, ResponsePayload responsePayload, out ResultCodes result)
        {
            var message = new List<byte>();
            for (var i = header.HeaderSize(); i < bytes.Count; i++)
            {
                message.Add(bytes[i]);
            }

            var payload = responsePayload.GetData(message);
            result = responsePayload.Result;
            return payload;
        }

        /// <summary>
        /// The first byte selects which header layout, and so which HeaderSize, precedes the
        /// message type. Connection-id and PSK-encrypted frames share one layout, and any
        /// unrecognized first byte is treated as headerless.
        /// </summary>
        private TransportHeader CreateTransportHeader(List<byte> bytes)
        {
            switch (bytes[0])
            {
                case Definitions.ExtendedRoboticsProtocolWithConnectionId:
                    return new TransportHeaderWithConnectionId();
                case Definitions.ExtendedRoboticsProtocolWithTransactionId:
                    return new TransportHeader();
                case Definitions.ExtendedRoboticsProtocolPskEncrypted:
                    return new TransportHeaderWithConnectionId();
                default:
                    return new NoTransportHeader();
            }
        }

        private void AddCrcStartEndToBuffer(List<byte> buffer)
        {
            // The CRC is calculated before 0x02 is inserted at the front, so the start byte is not
            // part of its input; the 0x03 end byte is appended after it.
            var crc8 = Checksum.CalcCrc8(buffer.ToArray(), 0, buffer.Count - 1);
            buffer.Add(crc8);
            buffer.Insert(0, 0x02);
            buffer.Add(0x03);
        }

        private void AddPayloadToBuffer(int msgType, List<byte> payload, List<byte> buffer)
        {
            // Writes the type bytes, a single length byte and the payload, in that order, after
            // any header bytes the caller has already added.
            AddMessageType(msgType, buffer);
            buffer.Add((byte)payload.Count);
            buffer.AddRange(payload);
        }

        private byte[] AddPayload(RalretraElement ralretraElement)
        {
            var message = new List<byte>();

            var dataBuffer = new List<byte>();

            // An optional subCmd byte from the element's protocol data precedes the in-parameters.
            if (ralretraElement.Protocol.TryGetValue("subCmd", out var sub) && !string.IsNullOrEmpty(sub))
            {
                var subCmd = StringByteToByte(sub);
                dataBuffer.Add(subCmd);
            }

            AddArgumentsToData(ralretraElement, dataBuffer);
            message.AddRange(dataBuffer);
            return message.ToArray();
        }

        private byte[] AddPayload(RalretraAttribute ralretraAttribute, bool includeIndex)
        {
            var message = new List<byte>();

            var dataBuffer = new List<byte>();
            AddArgumentsToData(ralretraAttribute, dataBuffer, includeIndex);
            message.AddRange(dataBuffer);
            return message.ToArray();
        }

        private byte StringByteToByte(string subCommand)
        {
            // Both '0x1A' and '26' give 26; values outside 0-255 make Convert throw.
            if (subCommand.StartsWith("0x"))
            {
                return Convert.ToByte(subCommand, 16);
            }

            return Convert.ToByte(subCommand, 10);
        }

        private void AddArgumentsToData(RalretraAttribute ralretraAttribute, List<byte> data, bool includeIndex)
        {
            // includeIndex controls whether IndexParameter is written ahead of the other
            // parameters.
            if (includeIndex)
            {
                AddArgumentToData(data, ralretraAttribute.IndexParameter);
            }

            foreach (var arg in ralretraAttribute.Parameters.Values)
            {
                AddArgumentToData(data, arg);
            }
        }

        private void AddArgumentsToData(RalretraElement ralretraElement, List<byte> data)
        {
            foreach (var arg in ralretraElement.InParameters.Values)
            {
                AddArgumentToData(data, arg);
            }
        }

        /// <summary>
        /// Appends one argument in the same layouts UpdateParameters reads, with numeric values in
        /// host byte order through BitConverter.
        /// </summary>
        private void AddArgumentToData(List<byte> data, RalretraArgument arg)
        {
            switch (arg.Type.SimpleType)
            {
                case RalretraSimpleType.Ascii:
                    var stringValue = arg.ValueAsString;
                    var length = arg.Length;
                    // Fixed-length text is UTF-8, cut to Length bytes and zero-padded, so Length 8
                    // and 'Mow' give 3 text bytes and 5 zeros. Variable-length text gets a single
                    // 0 terminator.
                    if (arg.Length > 0)
                    {
                        var stringBytes = System.Text.Encoding.UTF8.GetBytes(stringValue);
                        var padSize = length - stringBytes.Length;
                        data.AddRange(stringBytes.Take(length));
                        data.AddRange(new byte[Math.Max(padSize, 0)]);
                    }
                    else
                    {
                        data.AddRange(System.Text.Encoding.UTF8.GetBytes(stringValue));
                        data.Add(0);
                    }

                    break;
                case RalretraSimpleType.UCS2:
                    var mowerName = arg.ValueAsString;
                    // Fixed-length UCS2 is written into a zeroed buffer of GetInternalLength
                    // bytes. Variable-length UCS2 is sent with a terminating null character, added
                    // if the text lacks one.
                    if (arg.Length > 0)
                    {
                        var nameBytes = new byte[arg.GetInternalLength()];
                        Ucs2Converter.StringToUCS2(mowerName).CopyTo(nameBytes, 0);
                        data.AddRange(nameBytes);
                    }
                    else
                    {
                        if (!mowerName.EndsWith("\0")) //Dirty way to make sure that the last cahr is null
                        {
                            mowerName = mowerName + "\0";
                        }

                        data.AddRange(Ucs2Converter.StringToUCS2(mowerName));
                    }

                    break;
                case RalretraSimpleType.ByteArray:
                    data.AddRange(arg.ValueAsByteArray);
                    break;
                case RalretraSimpleType.Bool:
                case RalretraSimpleType.UInt8:
                    data.Add(arg.ValueAsUInt8);
                    break;
                case RalretraSimpleType.UInt16:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt16));
                    break;
                case RalretraSimpleType.RoboticsVersion:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt16));
                    break;
                case RalretraSimpleType.UInt32:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt32));
                    break;
                case RalretraSimpleType.UnixTime:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt32));
                    break;
                case RalretraSimpleType.UInt64:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt64));
                    break;
                case RalretraSimpleType.Int16:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsInt16));
                    break;
                case RalretraSimpleType.Int32:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsInt32));
                    break;
                case RalretraSimpleType.Int64:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsInt64));
                    break;
                case RalretraSimpleType.Int8:
                    data.Add((byte)arg.ValueAsInt8);
                    break;
                default:
                    // Unhandled types are logged and add no bytes.
                    _logger.Warn($"Failed to {nameof(AddArgumentToData)} for {nameof(RalretraSimpleType)}.{arg.Type.SimpleType}");
                    break;
            }
        }

        private int MessageTypeAsInt(string messageType)
        {
            // Parses msgType text the same way as StringByteToByte but into an int, so '0x120'
            // gives 288.
            if (messageType.StartsWith("0x"))
            {
                return Convert.ToInt32(messageType, 16);
            }

            return Convert.ToInt32(messageType, 10);
        }

        private List<byte> CreateMessageFromPayload(byte[] payload, string id)
        {
            var msgType = MessageTypeAsInt(id);
            return CreateHeaderFromMessageType(payload, msgType);
        }

        private List<byte> CreateHeaderFromMessageType(byte[] payload, int msgType)
        {
            List<byte> message;
            // Types above 0x7f get a transaction-id header; smaller types go out headerless.
            if (msgType > 0x7f)
            {
                var header = new TransportHeader()
                {
                    Encrypted = false, ProtocolId = Definitions.ExtendedRoboticsProtocolWithTransactionId, TransactionId = _transactionId
                };
                // Advances the id after it has been placed in the header, wrapping 255 back to 0.
                _transactionId = _transactionId != 255 ? _transactionId += 1 : (byte)0;
                message = CreateMessage(header, payload, msgType);
            }
            else
            {
                var noHeader = new NoTransportHeader();
                message = CreateMessage(noHeader, payload, msgType);
            }

            return message;
        }

        private void AddMessageType(int msgType, List<byte> payload)
        {
            // Two-byte types set the top bit to mark the wide form: 0x120 becomes 0x8120, written
            // as 0x81 then 0x20, high byte first, unlike the length field.
            if (MessageTypeSize(msgType) == 2)
            {
                msgType |= 0x8000;
                var upper = (byte)(msgType >> 8);
                var lower = (byte)(msgType & 0xff);
                payload.Add(upper);
                payload.Add(lower);
            }
            else
            {
                payload.Add((byte)msgType);
            }
        }

        /// <summary>
        /// Types up to 0x7f fit in one byte.
        /// </summary>
        private int MessageTypeSize(int msgType) => msgType > 0x7f ? 2 : 1;

        /// <summary>
        /// Reads bytes as chars from index until a 0 byte, the end of the buffer or size bytes,
        /// whichever comes first.
        /// </summary>
        private string GetNullTerminatedStringFromBuffer(byte[] buffer, int index, int size)
        {
            var res = "";
            if (size == 0 || size == -1)
            {
                for (var i = index; i < buffer.Length; i++)
                {
                    if (buffer[i] == 0)
                    {
                        size = i;
                        break;
                    }
                }
            }

            if (size == -1)
            {
                size = buffer.Length - index;
            }

            for (var i = index; i < index + size; i++)
            {
                if (i >= buffer.Length)
                {
                    return res;
                }

                var c = buffer[i];
                if (c == 0)
                {
                    return res;
                }

                res += (char)c;
            }

            return res;
        }

        /// <summary>
        /// Copies up to size bytes from index. Size 0 means the rest of the buffer, and the copy
        /// stops early at the buffer end.
        /// </summary>
        private byte[] GetByteArrayFromBuffer(byte[] buffer, int index, int size)
        {
            var list = new List<byte>();
            if (size == 0)
            {
                size = buffer.Length;
            }

            for (var i = index; i < index + size; i++)
            {
                if (i >= buffer.Length)
                {
                    return list.ToArray();
                }

                list.Add(buffer[i]);
            }

            return list.ToArray();
        }
    }
}
