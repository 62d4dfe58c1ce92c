/*
 * Turns request elements into byte frames that start with a packed 32-bit identifier header, and
 * matches received frames back to the pending request. RalretraElementToByteArray packs class,
 * flags, message id, rx node and tx node into the header word. It then appends either a file-path
 * block or each input argument. Add decodes the same header from an incoming frame and compares it
 * with a clone of the pending element. For flags 1 and 3 it parses the outputs from byte 4 and
 * raises HandleResponse; for flags 0 and 2 it raises HandleResponseNotOk. Both directions first
 * call IsG4Protocol to check the required keys, and no per-call state is stored.
 */
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Wheeled.Protocols.Rider
{
    public class CANProtocolG4 : IProtocol
    {
        #region Events

        /// <summary>
        /// Raised by Add when a received frame matches the pending element with flag 1 or 3; the
        /// args carry the clone with its parsed outputs and a transaction id of 0.
        /// </summary>
        public event EventHandler<ResponseOkArgs>     HandleResponse;
        /// <summary>
        /// Raised by Add for a matching frame whose flag field is 0 or 2.
        /// </summary>
        public event EventHandler<ResponseNotOkArgs>  HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs>  HandleEvent;
        public event EventHandler<ProtocolLogEventArgs> HandleLogEvent;
        public event EventHandler<System.Collections.Generic.Dictionary<string, object>> HandleCustomSettings;
        public event EventHandler<string>             SendMessageRequested;

        /// <summary>
        /// Each Fire helper raises its event with this instance as sender; the null-conditional
        /// call makes raising an event with no subscribers a no-op.
        /// </summary>
        private void FireResponseOk(ResponseOkArgs input)
        {
            HandleResponse?.Invoke(this, input);
        }

        private void FireResponseNotOk(ResponseNotOkArgs input)
        {
            HandleResponseNotOk?.Invoke(this, input);
        }

        private void FireEvent(ProtocolEventArgs input)
        {
            HandleEvent?.Invoke(this, input);
        }

        private void FireLogEvent(ProtocolLogEventArgs input)
        {
            HandleLogEvent?.Invoke(this, input);
        }

        private void FireCustomSettings(System.Collections.Generic.Dictionary<string, object> input)
        {
            HandleCustomSettings?.Invoke(this, input);
        }

        private void FireSendMessReq(string input)
        {
            SendMessageRequested?.Invoke(this, input);
        }

        #endregion



        #region G4 Bit Mask Definitions



        /// <summary>
        /// Bit 29 of the header word, set when the requested class is above 7 and so cannot fit the
        /// 3-bit class field.
        /// </summary>
        private static readonly uint CanPeriodic       = 0x20000000;
        /// <summary>
        /// Bit 30, set when the element carries chunk size, encryption flag and file path inputs,
        /// which switches the payload to the file-path layout.
        /// </summary>
        private static readonly uint CanFilePath       = 0x40000000;
        /// <summary>
        /// Sets bits 29 and 30 together, so it overlaps both CanPeriodic and CanFilePath; it is
        /// only applied for class 7 when the nonIsoMultiframe input is non-zero.
        /// </summary>
        private static readonly uint CanNonIsoMultiframe= 0x60000000;

        /// <summary>
        /// Class value that enables the non-ISO multiframe bit; it is compared to the unmasked
        /// class, so only exactly 7 qualifies.
        /// </summary>
        private static readonly uint CanClassMultiframe = 0x7;

        /// <summary>
        /// The mask/shift pairs lay out the header word: class in bits 26-28, flags in 24-25,
        /// message id in 10-23, rx node in 5-9 and tx node in 0-4. Example: class 2, flags 1,
        /// message id 5, rx 3, tx 1 gives 0x08000000 + 0x01000000 + 0x1400 + 0x60 + 0x1 =
        /// 0x09001461.
        /// </summary>
        private static readonly uint CanClassMask = 0x7;
        private static readonly int  CanClassShift = 26;

        /// <summary>
        /// Two flag bits; on receive, Add treats 1 and 3 as success and 0 and 2 as errors.
        /// </summary>
        private static readonly uint  CanFlagMask = 0x3;
        private static readonly int   CanFlagShift = 24;

        /// <summary>
        /// 14-bit message id, values 0 to 16383; higher bits are dropped by the mask.
        /// </summary>
        private static readonly uint  CanMessIdMask = 0x3FFF;
        private static readonly int   CanMessIdShift = 10;

        /// <summary>
        /// The rx and tx node fields are 5 bits each, so node ids range from 0 to 31.
        /// </summary>
        private static readonly uint  CanRxIdMask = 0x1F;
        private static readonly int   CanRxIdShift = 5;
        
        private static readonly uint  CanTxIdMask = 0x1F;
        private static readonly int   CanTxIdShift = 0;
        #endregion



        #region Protocol Maps parameter keys
        /// <summary>
        /// rxNodeId is read from the inputs or the protocol map, the other header fields only from
        /// the protocol map, and chunkSize, encrypted, filePath and nonIsoMultiframe only from the
        /// inputs.
        /// </summary>
        private const string rxNodeKey = "rxNodeId";
        private const string classKey = "class";
        private const string flagsKey = "flags";
        private const string messageIdKey = "messageId";
        private const string txNodeKey = "txNodeId";
        private const string chunkSizeKey = "chunkSize";
        private const string encryptedKey = "encrypted";
        private const string filePathKey = "filePath";
        private const string nonIsoMultiframeKey = "nonIsoMultiframe";

        #endregion



        #region fields and constructors
        /// <summary>
        /// This must equal the protocol name in the RalretraProtocol files, or elements are not routed
        /// to this class.
        /// </summary>
        public const string ProtocolName = "G4CanProtocol"; //This string need to match the protocol name in RalretraProtocol files

        /// <summary>
        /// May be null; every use goes through a null-conditional call, so logging is skipped when
        /// no logger is given.
        /// </summary>
        private readonly NLog.ILogger _log;

        public CANProtocolG4(NLog.ILogger log,
                             JalveLor.RalretraParser.IParser parser)
        {
            _log = log;
        }

        #endregion

        #region IProtocol interface implementation

        public string Name()
        {
            return ProtocolName;
        }

        public void Reset()
        {   // Invoked if protocol has been idle for too long, specific protocol need to decide what happens
        }

        public string RalretraStatusMessage()
        {// AlleZo need a string to start continues status message (in order to be fast and simple in TD) 
            return "Command.ConnectionStatusG4()";
        }

        /// <summary>
        /// Completes synchronously with an empty list; the device, header map and token are not
        /// read.
        /// </summary>
        public async Task<List<string>> InitAsync(IAlleZo device,
                                           Dictionary<string, string> ralretraHeaderProtocol,
                                           CancellationToken          cancel)
        {
            return new List<string>();
        }

        /// <summary>
        /// Builds the outgoing frame: a 4-byte header word followed by the payload. Returns an
        /// empty array if IsG4Protocol rejects the element; transactionId is set to 0 before
        /// anything else runs.
        /// </summary>
        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            List<byte> canFrame = new List<byte>();
            transactionId = 0; // Not used in G4 CAN Protocol

            try
            {

                if (IsG4Protocol(ralretraElement))
                {
                    // Convert.ToUInt32 throws on a non-numeric value; the catch below clears the
                    // frame, logs and rethrows.
                    uint inClass = Convert.ToUInt32(ralretraElement.Protocol[classKey]);
                    // Only the low 3 bits of the class go into bits 26-28; for class 9 that is 1
                    // << 26 = 0x04000000, and the next check adds the periodic bit for 0x24000000.
                    uint transmitingData4 = (inClass & CanClassMask) << CanClassShift;
                    if (CanClassMask < inClass)
                        transmitingData4 |= CanPeriodic;
                    else if (CanClassMultiframe == inClass &&
                        ralretraElement.InParameters.ContainsKey(nonIsoMultiframeKey) &&
                        ralretraElement.InParameters[nonIsoMultiframeKey].ValueAsInt8 != 0)
                    {
                        // Reached only for class exactly 7 with a non-zero nonIsoMultiframe input;
                        // that input is later skipped by AddDataToFrame.
                        transmitingData4 |= CanNonIsoMultiframe;
                    }
                    // The fields are masked and do not overlap each other or bits 29-30, so adding
                    // them gives the same result as OR-ing them in.
                    transmitingData4 += (Convert.ToUInt32(ralretraElement.Protocol[flagsKey]) & CanFlagMask) << CanFlagShift;
                    transmitingData4 += (Convert.ToUInt32(ralretraElement.Protocol[messageIdKey]) & CanMessIdMask) << CanMessIdShift;
                    // When the element has any inputs, the rx node comes from its rxNodeId input,
                    // which IsG4Protocol has required to exist in that case; with no inputs it
                    // comes from the protocol map.
                    transmitingData4 += ralretraElement.InParameters.Count > 0 ? ((uint)ralretraElement.InParameters[rxNodeKey].ValueAsInt8 & CanRxIdMask) << CanRxIdShift :
                                                                            ((Convert.ToUInt32(ralretraElement.Protocol[rxNodeKey])) & CanRxIdMask) << CanRxIdShift;
                    transmitingData4 += (Convert.ToUInt32(ralretraElement.Protocol[txNodeKey]) & CanTxIdMask) << CanTxIdShift;

                    // The file-path layout is chosen only when chunkSize, encrypted and filePath
                    // are all inputs; any other inputs are then not written.
                    if(ralretraElement.InParameters.ContainsKey(chunkSizeKey) &&
                        ralretraElement.InParameters.ContainsKey(encryptedKey) &&
                        ralretraElement.InParameters.ContainsKey(filePathKey))
                    {
                        // Layout: header (4 bytes), encrypted (1 byte), chunk size (2 bytes), then
                        // the path's ASCII bytes with no length prefix or terminator, so the path
                        // runs to the end of the frame. A 10-character path gives a 17-byte frame.
                        transmitingData4 |= CanFilePath;
                        // BitConverter writes the header in the host's byte order, least
                        // significant byte first on little-endian machines; Add reads it back the
                        // same way.
                        canFrame.AddRange(BitConverter.GetBytes(transmitingData4));
                        canFrame.Add(ralretraElement.InParameters[encryptedKey].ValueAsUInt8);
                        // The chunk size is also written in host byte order, unlike the integer
                        // inputs in AddDataToFrame, which are reversed.
                        canFrame.AddRange(BitConverter.GetBytes(ralretraElement.InParameters[chunkSizeKey].ValueAsUInt16));
                        canFrame.AddRange(System.Text.Encoding.ASCII.GetBytes(ralretraElement.InParameters[filePathKey].ValueAsString));
                    }
                    else
                    {
                        canFrame.AddRange(BitConverter.GetBytes(transmitingData4));
                        // Every input except the rx node and nonIsoMultiframe follows the header,
                        // serialized by AddDataToFrame.
                        AddDataToFrame(ralretraElement.InParameters, canFrame);
                    }
                }
                else
                {
                   // No exception here: the caller receives an empty array and only the log shows
                   // why.
                   _log?.Error("Missing input data and/or protocol data needed for the creation of the message Id");
                }
            }
            catch (Exception ex)
            {
                canFrame.Clear();
                _log?.Error(ex);
                // Any failure, including an unsupported input type from AddDataToFrame, is logged
                // and rethrown, so no partial frame is returned.
                throw ex;
            }

            return canFrame.ToArray();
        }

        /// <summary>
        /// Handles one received frame against the element awaiting a reply. The header is compared
        /// field by field with the element's class, message id and rx node. The flag field then
        /// picks HandleResponse, HandleResponseNotOk or only a log entry.
        /// </summary>
        public void Add(byte[] data, RalretraElement inputElement)
        {
            try
            {
                int dataIndex;
                // Outputs are written into this clone, and the clone is what the raised events
                // carry.
                RalretraElement pendingRalretraElement = inputElement?.CloneElement();
                // A frame shorter than the 4-byte header, a null element, or an element that fails
                // IsG4Protocol all fall to the logging branch without raising an event.
                if (null != pendingRalretraElement && data.Length >= 4 && IsG4Protocol(pendingRalretraElement))
                {
                    uint transmittedData4 = BitConverter.ToUInt32(data, 0);
                    dataIndex = 4;

                    uint rxClass = (transmittedData4 >> CanClassShift) & CanClassMask;
                    uint rxFlags = (transmittedData4 >> CanFlagShift) & CanFlagMask;
                    uint rxMessageId = (transmittedData4 >> CanMessIdShift) & CanMessIdMask;
                    // The reply's tx field (bits 0-4) is what gets compared with the rx node the
                    // request was built with.
                    uint rxRxNode = (transmittedData4 >> CanTxIdShift) & CanTxIdMask;

                    // The expected class is masked to 3 bits like the transmitted one, so a
                    // request with class 9 matches frames whose class field is 1.
                    uint classId = Convert.ToUInt32(pendingRalretraElement.Protocol[classKey]) & CanClassMask;
                    uint messageId = Convert.ToUInt32(pendingRalretraElement.Protocol[messageIdKey]) & CanMessIdMask;
                    // Unlike in RalretraElementToByteArray, the rx node is taken from the inputs
                    // whenever the key exists there, regardless of how many inputs there are.
                    uint rxNode = (pendingRalretraElement.InParameters.ContainsKey(rxNodeKey) ? ((uint)pendingRalretraElement.InParameters[rxNodeKey].ValueAsInt8 & CanRxIdMask) :
                                  (Convert.ToUInt32(pendingRalretraElement.Protocol[rxNodeKey]))) & CanRxIdMask;

                    // All three identity fields must match; flag values 1 and 3 count as success.
                    if (rxClass == classId && rxMessageId == messageId && rxRxNode == rxNode &&
                        (0x01 == rxFlags || 0x03 == rxFlags))
                    {
                        // Read Response or Periodic message, parsing according to RalretraElements OutParams
                        if (0 != pendingRalretraElement.OutParameters.Count)
                        {
                            // Parsing starts at byte 4, right after the header; if the frame is
                            // too short for the outputs, ParseOutputParameters throws and no event
                            // is raised.
                            ParseOutputParameters(pendingRalretraElement.OutParameters, data, dataIndex);
                        }

                        FireResponseOk(new ResponseOkArgs { Element = pendingRalretraElement, RawMessage = data, TransactionId = 0 });
                    }
                    else if (0x00 == rxFlags && rxClass == classId && rxMessageId == messageId && rxRxNode == rxNode)
                    {
                        FireResponseNotOk(new ResponseNotOkArgs { Element = pendingRalretraElement, Error = "Request execution error, flag = 0", RawMessage = data, TransactionId = 0 });
                    }
                    else if (0x02 == rxFlags && rxClass == classId && rxMessageId == messageId && rxRxNode == rxNode)
                    {
                        FireResponseNotOk(new ResponseNotOkArgs { Element = pendingRalretraElement, Error = "The system master got a CAN request frame, flag = 2", RawMessage = data, TransactionId = 0 });
                    }
                    else
                    {
                        // A frame whose class, message id or rx node differs is only logged; no
                        // event is raised, so the request stays unanswered by this call.
                        _log?.Error("The handled CAN frame does not correspond to this pending request.");
                    }
                }
                else
                {
                    // The data length is logged even when the cause was a missing element or a
                    // failed IsG4Protocol check.
                    _log?.Error($"{data.Length} is not a supported data length or not input RalretraElement in the \"CANProtocolG4.Add\" function");

                    if (null == pendingRalretraElement)
                    {
                        _log?.Info("The pending request is null!");
                        // Hex dump of the raw frame, e.g. bytes 0x0A and 0xFF log as "0x0A, 0xFF,
                        // ".
                        String byteString = "";
                        foreach (byte b in data)
                        {
                            byteString += string.Format("0x{0:X2}, ", b);
                        }
                        _log?.Info(byteString);
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw ex;
            }
        }

        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {  // Update arguments in RalretraElement based on input

        }

        public void DeviceDisconnected()
        {

        }

        public void FirmwareUpdateDidEnd()
        {
        }

        public void FirmwareUpdateWillBegin()
        {
        }

        /// <summary>
        /// Returns false for every event id, so no element is matched to an event.
        /// </summary>
        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {   // AlleZo detected that RalretraElement is invalid for the device and is sending the eventId back to the protocol
            // i.e. offline WiFi device doesn't respond to read battery level
            return false;
        }

        public void ElementFromTransactionId(Func<int, RalretraElement> callback)
        {
            // Sent IProtocol from AlleZo if protocol need a ralretra element to complete task.
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Checks the keys both directions rely on and logs what is missing. The rx node must be an
        /// input when the element has any inputs, and a protocol-map entry when it has none. Class,
        /// flags, message id and tx node must be in the protocol map.
        /// </summary>
        private bool IsG4Protocol(RalretraElement ralretraElement)
        {
            bool isCanProtocol = false;
            try
            {
                // check rxNode as a header parameter or protocol parameter
                if ((ralretraElement.InParameters.Count > 0 && ralretraElement.InParameters.ContainsKey(rxNodeKey)) ||
                    (ralretraElement.InParameters.Count == 0 && ralretraElement.Protocol.ContainsKey(rxNodeKey)))
                {
                    if (ralretraElement.Protocol.ContainsKey(classKey) &&
                        ralretraElement.Protocol.ContainsKey(flagsKey) &&
                        ralretraElement.Protocol.ContainsKey(messageIdKey) &&
                        ralretraElement.Protocol.ContainsKey(txNodeKey))
                    {
                        isCanProtocol = true;
                        return isCanProtocol;
                    }
                }
                // Reached only when validation failed. The rx-node message is logged unless both
                // the inputs and the protocol map hold the key, so it can appear even when the rx
                // node was present where needed.
                if (!ralretraElement.InParameters.ContainsKey(rxNodeKey) ||
                    !ralretraElement.Protocol.ContainsKey(rxNodeKey))
                {
                    _log?.Info("G4 ralretraElement is missing the rx node key!");
                }
                if (!ralretraElement.Protocol.ContainsKey(classKey))
                {
                    _log?.Info("G4 ralretraElement is missing the class key!");
                }
                if (!ralretraElement.Protocol.ContainsKey(flagsKey))
                {
                    _log?.Info("G4 ralretraElement is missing the flags key!");
                }
                if (!ralretraElement.Protocol.ContainsKey(messageIdKey))
                {
                    _log?.Info("G4 ralretraElement is missing the message Id key!");
                }
                if (!ralretraElement.Protocol.ContainsKey(txNodeKey))
                {
                    _log?.Info("G4 ralretraElement is missing the tx node key!");
                }
            }
            catch (Exception ex)
            {
                // Exceptions such as one from a null element are logged and reported as false
                // rather than thrown.
                _log?.Error(ex);
            }
            return isCanProtocol;

        }

        /// <summary>
        /// Appends each input argument in the dictionary's enumeration order, so that order defines
        /// the payload layout the receiver must expect. Integers go out big-endian on a
        /// little-endian host, strings as UTF-8.
        /// </summary>
        private void AddDataToFrame(Dictionary<string, RalretraArgument> inParams, List<byte> canFrame)
        {
            try
            {
                foreach (KeyValuePair<string, RalretraArgument> inputParam in inParams)
                {
                    // The rx node and nonIsoMultiframe values are already carried in the header
                    // word, so they are not repeated in the payload.
                    if (!inputParam.Key.Equals(rxNodeKey) && !inputParam.Key.Equals(nonIsoMultiframeKey))
                    {
                        switch (inputParam.Value.Type.SimpleType)
                        {
                            case RalretraSimpleType.Ascii:
                                {
                                    string str = inputParam.Value.ValueAsString;
                                    int length = inputParam.Value.Length;   // if length is negative ((-)1 is used) the ralretraElement.length string contain (strLength) number of bytes  

                                    // Add padding or terminator (\0)
                                    if (0 < length)
                                    {
                                        // Fixed-length field: with length 8 and "abc", 3 string
                                        // bytes are followed by 5 zero bytes, giving 8 bytes and
                                        // no separate terminator.
                                        int padding = length - str.Length;
                                        if (0 < str.Length)
                                        {
                                            canFrame.AddRange(System.Text.Encoding.UTF8.GetBytes(str));
                                        }
                                        canFrame.AddRange(new byte[padding]);
                                    }
                                    else
                                    {
                                        // A length of zero or less means a variable string,
                                        // written with a trailing 0 byte; an empty string yields
                                        // just that one byte.
                                        canFrame.AddRange(System.Text.Encoding.UTF8.GetBytes(str));
                                        canFrame.Add(0);    // Add null terminator
                                    }
                                }
                                break;
                            case RalretraSimpleType.UInt8:
                                {
                                    canFrame.Add(inputParam.Value.ValueAsUInt8);
                                }
                                break;
                            case RalretraSimpleType.UInt16:
                                {
                                    // BitConverter gives host order; reversing it makes 0x1234 go
                                    // out as 0x12, 0x34 on a little-endian host. The wider integer
                                    // cases below follow the same rule.
                                    canFrame.AddRange(BitConverter.GetBytes(inputParam.Value.ValueAsUInt16).Reverse());
                                }
                                break;
                            case RalretraSimpleType.UInt32:
                                {
                                    canFrame.AddRange(BitConverter.GetBytes(inputParam.Value.ValueAsUInt32).Reverse());
                                }
                                break;
                            case RalretraSimpleType.UInt64:
                                {
                                    canFrame.AddRange(BitConverter.GetBytes(inputParam.Value.ValueAsUInt64).Reverse());
                                }
                                break;
                            case RalretraSimpleType.Int8:
                                {
                                    // unchecked keeps the two's complement bits, so -1 is sent as
                                    // 0xFF.
                                    canFrame.Add(unchecked((byte)inputParam.Value.ValueAsInt8));
                                }
                                break;
                            case RalretraSimpleType.Int16:
                                {
                                    canFrame.AddRange(BitConverter.GetBytes(inputParam.Value.ValueAsInt16).Reverse());
                                }
                                break;
                            case RalretraSimpleType.Int32:
                                {
                                    canFrame.AddRange(BitConverter.GetBytes(inputParam.Value.ValueAsInt32).Reverse());
                                }
                                break;
                            case RalretraSimpleType.Int64:
                                {
                                    canFrame.AddRange(BitConverter.GetBytes(inputParam.Value.ValueAsInt64).Reverse());

                                }
                                break;
                            case RalretraSimpleType.ByteArray:
                                {
                                    // Raw bytes with no length prefix; nothing in the frame marks
                                    // where the array ends.
                                    canFrame.AddRange(inputParam.Value.ValueAsByteArray);
                                }
                                break;
                            default:
                                {
                                    _log?.Error(" Data Type Type of " + inputParam.Key + "not yet Implemented/supported by RALRETRA");
                                    // An unsupported type aborts the whole frame; the catch below
                                    // and the one in RalretraElementToByteArray log and rethrow.
                                    throw new ArgumentOutOfRangeException(nameof(inputParam.Value.Type), inputParam.Value.Type, null);
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fills the element's output arguments from data, starting at dataIndex and advancing past
        /// each value in the dictionary's enumeration order. Integers are read big-endian on both
        /// host byte orders. Every short read throws ArgumentException, which is logged and
        /// rethrown.
        /// </summary>
        private void ParseOutputParameters(Dictionary<string, RalretraArgument> outParams, byte[] data, int dataIndex)
        {
            try
            {
                foreach (KeyValuePair<string, RalretraArgument> outputParam in outParams)
                {
                    switch (outputParam.Value.Type.SimpleType)
                    {
                        case RalretraSimpleType.Ascii:
                            {
                                // The bounds check uses the declared length; a negative length
                                // marks a string that consumes the rest of the frame.
                                if (data.Length >= (dataIndex + outputParam.Value.Length))
                                {
                                    string strOutput = BufferDataConversion.GetNullTerminatedStringFromBuffer(data, dataIndex, outputParam.Value.Length);
                                    outputParam.Value.Value = strOutput;
                                    if (0 <= outputParam.Value.Length)
                                    {
                                        dataIndex += outputParam.Value.Length;
                                    }
                                    else
                                    {
                                        // After a rest-of-frame string, any later integer or
                                        // byte-array output finds no bytes left and throws.
                                        dataIndex = data.Length;
                                    }
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, converting the rest of the data from ascii failed at: " + dataIndex.ToString());
                                }
                            }
                            break;
                        case RalretraSimpleType.ByteArray:
                            {
                                // A byte array also takes every remaining byte and needs at least
                                // one; at index 10 of a 13-byte frame, Value gets the last 3
                                // bytes.
                                if(dataIndex < data.Length)
                                {
                                    List<byte> dataList = new List<byte>(data);
                                    var arr = dataList.GetRange(dataIndex, (data.Length - dataIndex));
                                    outputParam.Value.Value = arr.ToArray();
                                    dataIndex = data.Length;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, converting the rest of the data to a byte array failed at: " + dataIndex.ToString());
                                }
                                
                            }
                            break;
                        case RalretraSimpleType.UInt8:
                            {
                                if (data.Length >= (dataIndex + 1))
                                {
                                    outputParam.Value.Value = data[dataIndex];
                                    dataIndex++;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, Extracting UInt8 failed at: " + dataIndex.ToString());
                                }
                            }
                            break;

                        case RalretraSimpleType.UInt16:
                            {
                                if (data.Length >= (dataIndex + 2))
                                {
                                    // On a little-endian host the bytes are assembled by hand,
                                    // most significant first; on a big-endian host BitConverter
                                    // already reads that order. Either way 0x12, 0x34 becomes
                                    // 0x1234.
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        outputParam.Value.Value = (UInt16)(data[dataIndex + 1] + (data[dataIndex] << 8));
                                    }
                                    else
                                    {
                                        outputParam.Value.Value = BitConverter.ToUInt16(data, dataIndex);
                                    }
                                    dataIndex += 2;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, Extracting UInt16 failed at: " + dataIndex.ToString());
                                }
                            }
                            break;
                        case RalretraSimpleType.UInt32:
                            {
                                if (data.Length >= (dataIndex + 4))
                                {
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        // Example: 0x00, 0x00, 0x01, 0x02 gives 0x0102 = 258.
                                        outputParam.Value.Value = (UInt32)(data[dataIndex + 3] + (data[dataIndex + 2] << 8) + (data[dataIndex + 1] << 16) + (data[dataIndex] << 24));
                                    }
                                    else
                                    {
                                        outputParam.Value.Value = BitConverter.ToUInt32(data, dataIndex);
                                    }
                                    dataIndex += 4;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, Extracting UInt32 failed at: " + dataIndex.ToString());
                                }
                            }
                            break;
                        case RalretraSimpleType.UInt64:
                            {
                                if (data.Length >= (dataIndex + 8))
                                {
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        // Reversing the 8 bytes turns big-endian input into the
                                        // host order BitConverter expects.
                                        byte[] lTempArray = data.Skip(dataIndex).Take(8).Reverse().ToArray();
                                        outputParam.Value.Value = BitConverter.ToUInt64(lTempArray, 0);
                                    }
                                    else
                                    {
                                        outputParam.Value.Value = BitConverter.ToUInt64(data, dataIndex);
                                    }
                                    dataIndex += 8;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, Extracting UInt64 failed at: " + dataIndex.ToString());
                                }
                            }
                            break;
                        case RalretraSimpleType.Int8:
                            {
                                if (data.Length >= (dataIndex + 1))
                                {
                                    // A byte of 0xFF becomes -1.
                                    outputParam.Value.Value = unchecked((sbyte)data[dataIndex]);
                                    dataIndex++;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, Extracting Int8 failed at: " + dataIndex.ToString());
                                }
                            }
                            break;
                        case RalretraSimpleType.Int16:
                            {
                                if (data.Length >= (dataIndex + 2))
                                {
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        // The sum is built as an int and narrowed; 0xFF, 0xFE
                                        // gives 65534, which casts to -2.
                                        outputParam.Value.Value = (Int16)(data[dataIndex + 1] + (data[dataIndex] << 8));
                                    }
                                    else
                                    {
                                        outputParam.Value.Value = BitConverter.ToInt16(data, dataIndex);
                                    }
                                    dataIndex += 2;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, Extracting Int16 failed at: " + dataIndex.ToString());
                                }
                            }
                            break;

                        case RalretraSimpleType.Int32:
                            {
                                if (data.Length >= (dataIndex + 4))
                                {
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        // The top byte shifted left 24 lands in the int sign bit,
                                        // so 0xFF, 0xFF, 0xFF, 0xFE gives 16777214 + (-16777216) =
                                        // -2.
                                        outputParam.Value.Value = (Int32)(data[dataIndex + 3] + (data[dataIndex + 2] << 8) + (data[dataIndex + 1] << 16)) + (data[dataIndex] << 24);
                                    }
                                    else
                                    {
                                        outputParam.Value.Value = BitConverter.ToInt32(data, dataIndex);
                                    }
                                    dataIndex += 4;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, Extracting Int32 failed at: " + dataIndex.ToString());
                                }
                            }
                            break;

                        case RalretraSimpleType.Int64:
                            {
                                if (data.Length >= (dataIndex + 8))
                                {
                                    if (BitConverter.IsLittleEndian)
                                    {
                                        byte[] lTempArray = data.Skip(dataIndex).Take(8).Reverse().ToArray();
                                        outputParam.Value.Value = BitConverter.ToInt64(lTempArray, 0);
                                    }
                                    else
                                    {
                                        outputParam.Value.Value = BitConverter.ToInt64(data, dataIndex);
                                    }
                                    dataIndex += 8;
                                }
                                else
                                {
                                    throw new ArgumentException("Not enough payload data bytes, Extracting Int64 failed at: " + dataIndex.ToString());
                                }
                            }
                            break;

                        default:
                            {
                                _log?.Error(" Data Type Type of " + outputParam.Key + "not yet Implemented/supported by RALRETRA");
                                // An unsupported output type stops the parse; outputs read before
                                // it keep their new values.
                                throw new ArgumentOutOfRangeException(nameof(outputParam.Value.Type), outputParam.Value.Type, null);
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                _log?.Error(ex);
                // Rethrown to Add, whose own catch logs the exception again and rethrows it.
                throw ex;
            }

        }
        #endregion
    }
}
