/*
 * Translates between request elements and raw CAN frames for a CANopen-style link.
 * RalretraElementToByteArray takes an element, builds a 4-byte CAN identifier from its function
 * code and node id, and then appends an NMT, SDO or PDO payload. Add receives a raw frame together
 * with the pending request element. It checks that the frame's node id and function code belong to
 * that request, then fills the element's output parameters from the payload. It reports the
 * outcome through HandleResponse or HandleResponseNotOk. SDO replies take their own path, which
 * splits into abort, block and expedited handlers according to the first payload byte.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Wheeled.Protocols.Rider
{
    /// <summary>
    /// Lightweight CanOpen protocol covering the NMT, SDO and PDO messages needed by this project.
    /// </summary>
    public class CANProtocolCanOpen : IProtocol
    {
        /// <summary>
        /// Returned by Name() as the identifier of this protocol.
        /// </summary>
        public const string protocolName = "CanOpenProtocol";

        public event EventHandler<ResponseOkArgs> HandleResponse;
        public event EventHandler<ResponseNotOkArgs> HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs> HandleEvent;
        public event EventHandler<ProtocolLogEventArgs> HandleLogEvent;
        public event EventHandler<Dictionary<string, Object>> HandleCustomSettings;
        public event EventHandler<string> SendMessageRequested;

        /// <summary>
        /// Keys looked up in an element's Protocol and InParameters dictionaries. Protocol values
        /// are strings read with uint.Parse, ushort.Parse or byte.Parse, so they must be decimal
        /// digits: an SDO request's fnCode is written "12", not "0C".
        /// </summary>
        public const string nodeIdKey = "nodeId";
        public const string fnCodeKey = "fnCode";

        // For SDO Specific
        public const string modeKey = "mode";
        public const string indexKey = "index";
        /// <summary>
        /// InParameters entry that names the target node of an NMT command. In Add it also gives
        /// the node id expected in an error-control reply, and it defaults to 0 when absent.
        /// </summary>
        public const string NMTNodeIdKey = "NMTNodeId";
        public const string subIndexKey = "subIndex";
        public const string initBitsKey = "initBits";
        public const string segDataKey = "segData";
        public const string dataBlkKey = "dataBlk";
        public const string dataChunkKey = "dataChunk";

        // For PDO Specific
        public const string PDOnodeIdKey = "PDOnodeId";

        // For command frame construction purpose only
        public const uint fnCodeMask = 0x0F;
        /// <summary>
        /// CAN identifier layout: bits 0-6 hold the node id, bits 7-10 hold the function code, and
        /// canOpenMask sets bit 31 on outgoing identifiers. Add masks incoming identifiers, so bit
        /// 31 plays no part in matching.
        /// </summary>
        public const int fnCodeShift = 7;
        public const uint nodeIdMask = 0x7F;
        public const int nodeIdShift = 0;
        public const uint canOpenMask = 0x80000000;

        // For SDO Message
        internal static readonly byte SDO_Abort = 0b100_00000;
        /// <summary>
        /// Requests use function code 0x0C (0x0C &lt;&lt; 7 = 0x600 plus the node id) and replies
        /// are matched on 0x0B (0x580 plus the node id). This pair is how Add ties an SDO reply to
        /// its request even though the codes differ.
        /// </summary>
        internal static readonly uint SDORxFnCode = 0x0C; // 0x0C(12)
        internal static readonly uint SDOTxFnCode = 0x0B; // 0x0B(11)

        // For NMT Messages
        internal static readonly uint NMT_FnCode = 0x0E; // 0x0E
        /// <summary>
        /// Has the same value as NMT_FnCode, so a request sent with 0x0E to a node is also matched
        /// by the reply clause that requires an equal function code.
        /// </summary>
        internal static readonly uint NMTErrorCtrl = 0x0E; // 0x0E

        // For Connect messages
        internal static readonly uint Connect_FnCode = 0x0F; // 0x0F

        // For PDO Messages
        public const uint PDO1_TxFnCode = 0x03;
        /// <summary>
        /// Transmit codes are the odd values 3, 5, 7 and 9, and receive codes are the even values
        /// 4, 6, 8 and 10. IsPDOTxFnCode and IsPDORxFnCode test for these sets.
        /// </summary>
        public const uint PDO1_RxFnCode = 0x04;
        public const uint PDO2_TxFnCode = 0x05;
        public const uint PDO2_RxFnCode = 0x06;
        public const uint PDO3_TxFnCode = 0x07;
        public const uint PDO3_RxFnCode = 0x08;
        public const uint PDO4_TxFnCode = 0x09;
        public const uint PDO4_RxFnCode = 0x0A;

        /// <summary>
        /// May be null. Every log call uses ?. so a null logger turns logging off without changing
        /// control flow.
        /// </summary>
        private readonly NLog.ILogger? _log;

        public string Name()
        {
            return protocolName;
        }

        /// <summary>
        /// Keeps only the logger, which may be null.
        /// </summary>
        public CANProtocolCanOpen(NLog.ILogger? log, IParser parser)
        {
            _log=log;
        }

        /// <summary>
        /// TransactionId is always 0, which matches the 0 that RalretraElementToByteArray hands
        /// out, because CAN frames carry no transaction id.
        /// </summary>
        protected virtual void FireHandleResponse(RalretraElement element,byte[] data)
        {
            HandleResponse?.Invoke(this, new ResponseOkArgs { Element=element, RawMessage=data, TransactionId=0 });
        }

        protected virtual void FireHandleResponseNotOk(string errorMsg, RalretraElement element, byte[] data)
        {
            HandleResponseNotOk?.Invoke(this, new ResponseNotOkArgs { Error=errorMsg, Element=element, RawMessage=data, TransactionId=0 });
        }

        /// <summary>
        /// Matches an incoming frame against the pending request element and fires exactly one
        /// response event, or only logs when the frame does not belong to that request. The frame
        /// must start with a 4-byte identifier, and any payload follows from byte 4.
        /// </summary>
        public void Add(byte[] data, RalretraElement inputElement)
        {
            // The element returned by CloneElement is the one that gets filled and passed to the
            // events. A null inputElement makes it null, which routes to the logging branch below.
            RalretraElement? ralretraReceivedElement = inputElement?.CloneElement();

            try
            {
                // The first four bytes are needed for the identifier. Frames shorter than 4 bytes,
                // or elements without an fnCode, fall to the final else and are only logged.
                if ((ralretraReceivedElement != null) && (data.Length >= 4) && ralretraReceivedElement.Protocol.ContainsKey(fnCodeKey))
                {
                    // Validation
                    if ((ralretraReceivedElement.InParameters.ContainsKey(nodeIdKey) || ((ralretraReceivedElement.InParameters.Count == 0) && ralretraReceivedElement.Protocol.ContainsKey(nodeIdKey))))
                    {
                        // The first four bytes hold the CAN identifier in host byte order, the
                        // same layout RalretraElementToByteArray writes with BitConverter.GetBytes; the
                        // payload starts at byte 4.
                        uint canId = BitConverter.ToUInt32(data, 0);

                        // Extract response fnCode & nodeId(of the device which has sent this response)

                        uint responseNodeId = canId & nodeIdMask;
                        // For example, canId 0x80000585 gives node 0x585 & 0x7F = 5 and function
                        // code (0x585 >> 7) & 0x0F = 0x0B, which is an SDO reply from node 5.
                        uint responseFnCode = (canId >> fnCodeShift) & fnCodeMask;

                        // A nodeId in Protocol takes precedence over one in InParameters. The
                        // validation above accepts a Protocol nodeId only when InParameters is
                        // empty, which is stricter than RalretraElementToByteArray.
                        uint requestedNodeId = (ralretraReceivedElement.Protocol.ContainsKey(nodeIdKey) ? uint.Parse(ralretraReceivedElement.Protocol[nodeIdKey]) : ralretraReceivedElement.InParameters[nodeIdKey].ValueAsUInt8);
                        uint requestedFnCode = uint.Parse(ralretraReceivedElement.Protocol[fnCodeKey]);

                        // Without an NMTNodeId input this is 0, so the NMT clause below then
                        // matches error-control frames from node 0.
                        uint requestedNMTNodeId = (ralretraReceivedElement.InParameters.ContainsKey(NMTNodeIdKey)) ? (uint)ralretraReceivedElement.InParameters[NMTNodeIdKey].ValueAsUInt8 : 0x00;

                        // The frame is accepted when it is an SDO reply to an SDO request from the
                        // same node, when it is an error-control frame from the requested NMT
                        // node, when it has the same node and function code as the request, or
                        // when it is a transmit PDO answering a receive-PDO request from the same
                        // node. && binds tighter than ||, so each of these clauses stands on its
                        // own.
                        if ((requestedFnCode == SDORxFnCode) && (responseFnCode == SDOTxFnCode) && (responseNodeId == requestedNodeId) ||
                            ((responseNodeId == requestedNMTNodeId) && (responseFnCode == NMTErrorCtrl)) || ((responseNodeId == requestedNodeId) && (responseFnCode == requestedFnCode)) ||
                            ((responseNodeId == requestedNodeId) && IsPDOTxFnCode(responseFnCode) && IsPDORxFnCode(requestedFnCode)))
                        {
                            // Output parameters are read from the payload, which starts right
                            // after the 4-byte identifier.
                            int dataIndex = 4;

                            // SDO replies fire their own events inside SDO_ResponseHandle, so no
                            // event is raised here for them.
                            if (responseFnCode == SDOTxFnCode)
                            {
                                SDO_ResponseHandle(ralretraReceivedElement, data);
                            }
                            else
                            {
                                // Parse Output Parameters
                                foreach (KeyValuePair<string, RalretraArgument> outParam in ralretraReceivedElement.OutParameters)
                                {
                                    // Each call reads the next value and advances dataIndex. A
                                    // payload too short for a parameter throws, the exception is
                                    // rethrown below, and no response event fires.
                                    ParseOutputParameters(outParam, data, ref dataIndex);
                                }

                                // The event carries the whole frame, including the 4-byte
                                // identifier.
                                FireHandleResponse(ralretraReceivedElement, data);
                            }
                        }
                        else if ((responseFnCode == NMTErrorCtrl) && ralretraReceivedElement.OutParameters.ContainsKey(nodeIdKey))
                        {
                            //For STOP and RSET cases
                            byte responseByte = (byte)responseNodeId;

                            // The id of the node that sent the error-control frame is stored in
                            // the nodeId output, so the caller learns which node answered.
                            ralretraReceivedElement.OutParameters[nodeIdKey].Value = responseByte;

                            FireHandleResponse(ralretraReceivedElement, data);
                        }
                        else
                        {
                            // Only logged: no event fires for a frame that belongs to another
                            // request.
                            _log?.Error("The response isn't corresponding with the Pending request");
                        }
                    }
                    else
                    {
                        // Reached when nodeId is absent from InParameters and is not in Protocol
                        // with empty InParameters.
                        _log?.Error("Missing Manditory input data and/or protocol data");
                    }
                }
                else if (ralretraReceivedElement == null)
                {
                    // With no pending request, the frame is logged as hex, e.g. bytes 0x85, 0x05
                    // become "0x85, 0x05, ", and then dropped.
                    _log?.Info("The pending request is null!");
                    string str = "";
                    foreach (byte ch in data)
                    {
                        str += $"0x{ch:X2}, ";
                    }

                    _log?.Info(str);
                    return;
                }
                else
                {
                    // Reached for a frame shorter than 4 bytes or an element without fnCode.
                    // Nothing is fired.
                    _log?.Error("Missing Manditory input data and/or protocol data");
                    return;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown to the caller of Add.
                _log?.Error(e);
                throw e;
            }
        }

        /// <summary>
        /// Handles a matched SDO reply. It needs the 4-byte identifier plus an 8-byte payload,
        /// strips the identifier, and dispatches on the payload's first byte, the command
        /// specifier.
        /// </summary>
        private void SDO_ResponseHandle(RalretraElement ralretraElement, byte[] data) // individual handle for SDO's Request & Response Model
        {
            try
            {
                if (data.Length >= 12) // 4 for nodeId&fnCode and 8 for payload
                {
                    int dataIndex = 4; // data index from which payload data starts
                    // From here on, offsets are relative to the payload: byte 0 is the specifier,
                    // bytes 1-2 the index, byte 3 the subindex and bytes 4-7 the data.
                    byte[] payLoad = new byte[data.Length - dataIndex];

                    Array.Copy(data, dataIndex, payLoad, 0, data.Length - dataIndex);

                    byte initBits = payLoad[0]; // Byte 0(cs)

                    // The specifier is stored before dispatch, so even abort replies expose it to
                    // the event handler when an initBits output is declared.
                    if (ralretraElement.OutParameters.ContainsKey(initBitsKey))
                    {
                        ralretraElement.OutParameters[initBitsKey].Value=initBits;
                    }

                    // The byte is compared as a whole, so an unlisted specifier value goes to the
                    // default branch even when its top three bits match a listed one.
                    switch (initBits)
                    {
                        // Equal to SDO_Abort (0b100_00000), the abort specifier.
                        case 0x80:
                            SDO_AbortResponseHandle(ralretraElement, payLoad);

                            break;

                        // Block replies, 0xA1 and 0xA2.
                        case 0b101_00001: // CS = 5
                        case 0b101_00010: // CS = 5

                            SDO_BlockTransferResponseHanlde(ralretraElement, payLoad);
                            break;

                        // Expedited uploads
                        case 0b010_00010: // CS = 2, 4byte or less
                        // These specifiers and the 0x60 and 0xA0 replies all go to one handler.
                        // That handler reads data from payload byte 4 according to the declared
                        // output types and does not look at any size bits in the specifier.
                        case 0b010_00011: // CS = 2, 3bytes
                        case 0b010_00111: // CS = 2, 2 bytes
                        case 0b010_01011: // CS = 2, 1 bytes
                        case 0b010_01111: // CS = 2, 0 byte -> Success response
                        case 0b011_00000: // CS = 3, 0 byte -> Success response
                        case 0b101_00000: // CS = 5, 0 byte -> Success response

                            SDO_ExpeditedResponseHandle(ralretraElement, payLoad);
                            break;

                        // Unlike the sub-handlers, which pass the payload, this error passes the
                        // whole frame as RawMessage.
                        default:
                            string error = $"Received Invalid/Not yet Implemented SDO initBits, initBits:{initBits}";
                            _log?.Error(error);
                            FireHandleResponseNotOk(error, ralretraElement, data);
                            break;
                    }
                }
                else
                {
                    // A reply shorter than 12 bytes is reported as not OK and is never parsed.
                    string error = "Invalid SDO response frame length";
                    _log?.Error(error);
                    FireHandleResponseNotOk(error, ralretraElement, data);
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                throw e;
            }
        }

        /// <summary>
        /// Confirms that the reply addresses the same object as the request and then reads the
        /// outputs from payload byte 4 onward.
        /// </summary>
        private void SDO_ExpeditedResponseHandle(RalretraElement ralretraElement, byte[] payLoad)
        {
            int payloadIndex = 4;
            try
            {
                if (ralretraElement.Protocol.ContainsKey(indexKey))
                {
                    if (ralretraElement.Protocol.ContainsKey(subIndexKey) || (ralretraElement.InParameters.ContainsKey(subIndexKey)))
                    {
                        // The request's index is a decimal string in Protocol, for example "24576"
                        // for 0x6000. The subindex comes from Protocol when present, otherwise
                        // from InParameters.
                        ushort requestSDOIndex = ushort.Parse(ralretraElement.Protocol[indexKey]);
                        byte requestSDOSubIndex = ralretraElement.Protocol.ContainsKey(subIndexKey) ? (byte.Parse(ralretraElement.Protocol[subIndexKey])) : (ralretraElement.InParameters[subIndexKey].ValueAsUInt8);

                        // Read in host byte order, which mirrors how FrameSDOMessage wrote the
                        // index with BitConverter.GetBytes, so payload bytes 0x00, 0x60 give
                        // 0x6000 on a little-endian host.
                        ushort responseSDOIndex = BitConverter.ToUInt16(payLoad, 1); // Bytes 1, 2
                        byte responseSDOSubIndex = payLoad[3]; // Byte 3

                        // Verify
                        if ((requestSDOIndex == responseSDOIndex) && (requestSDOSubIndex == responseSDOSubIndex))
                        {
                            // Parse Output Parameters
                            foreach (KeyValuePair<string, RalretraArgument> param in ralretraElement.OutParameters)
                            {
                                // initBits has already been set from byte 0, so it is skipped here
                                // to keep it from consuming payload bytes.
                                if (!param.Key.Equals(initBitsKey))
                                    ParseOutputParameters(param, payLoad, ref payloadIndex);
                            }

                            // The event carries the 8-byte payload, not the full frame.
                            FireHandleResponse(ralretraElement, payLoad);
                        }
                        else
                        {
                            string error = "Requested & Response SDO Indices aren't Matching";
                            _log?.Error(error);
                            // An index mismatch is reported as not OK and no outputs are filled.
                            FireHandleResponseNotOk(error, ralretraElement, payLoad);
                        }
                    }
                    else
                    {
                        // Only logged: with the index or subindex missing, no event fires, so the
                        // caller receives no response for this request.
                        _log?.Error("Pending requesting missing index/Sub-index key for Expedited transfer");
                    }
                }
                else
                {
                    _log?.Error("Pending requesting missing index/Sub-index key for Expedited transfer");
                }

            }
            catch (Exception e)
            {
                _log?.Error(e);
                throw e;
            }

        }

        /// <summary>
        /// Fills outputs from payload byte 1 onward without checking the index, and always fires
        /// HandleResponse with the payload.
        /// </summary>
        private void SDO_BlockTransferResponseHanlde(RalretraElement ralretraElement, byte[] payLoad)
        {
            int payloadIndex = 1; // since segData never has the initBits a block request doesn't even need an response frame yet we preserve this
            // Parse Output Parameters
            foreach (KeyValuePair<string, RalretraArgument> param in ralretraElement.OutParameters)
            {
                if (!param.Key.Equals(initBitsKey))
                    ParseOutputParameters(param, payLoad, ref payloadIndex);
            }

            FireHandleResponse(ralretraElement, payLoad);
        }

        /// <summary>
        /// Reads the 32-bit abort code from payload bytes 4-7 in host order and reports it as not
        /// OK. The length check in SDO_ResponseHandle guarantees that these bytes exist.
        /// </summary>
        private void SDO_AbortResponseHandle(RalretraElement ralretraElement, byte[] payLoad)
        {
            try
            {
                int payloadIndex = 4;
                uint responseErrorCode = BitConverter.ToUInt32(payLoad, payloadIndex);

                // The decimal text is the fallback when the code has no translation: 0x05040000
                // gives "84148224".
                string errorText = responseErrorCode.ToString();

                SDO_ErrorCodeTranslations(responseErrorCode, ref errorText);

                string error = "SDO Transfer Aborted, SDO Error: " + errorText;

                _log?.Error(error);
                FireHandleResponseNotOk(error, ralretraElement, payLoad);
            }
            catch (Exception e)
            {
                _log?.Error(e);
                throw e;
            }
        }

        /// <summary>
        /// Replaces error with a fixed text for the seven codes listed. For any other code it
        /// leaves the value the caller already set.
        /// </summary>
        private void SDO_ErrorCodeTranslations(uint errorCode, ref string error)
        {
            switch (errorCode)
            {
                case 0x06020000:
                    error = "Object does not exist in dictionary";
                    break;

                case 0x06040041:
                    error = "Object cannot be mapped to PDO";
                    break;

                case 0x06010042:
                    error = "Attempt to write to aread only object";
                    break;

                case 0x06010000:
                    error = "Unsupported access to an object";
                    break;

                case 0x05040003:
                    error = "Invalid sequence number";
                    break;

                case 0x05040001:
                    error = "Client/Server command Specifier not valid or unknown";
                    break;

                case 0x08000022:
                    error = "Data cannot be transferred or stored to the application because of the present device state";
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Incoming frames are decoded in Add, so this member and the interface members up to Reset
        /// do nothing.
        /// </summary>
        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payLoad)
        {
            return;
        }

        public void DeviceDisconnected()
        {
            return;
        }

        /// <summary>
        /// Always false, so no incoming frame is matched to an event through this member.
        /// </summary>
        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            return false;
        }

        public void ElementFromTransactionId(Func<int, RalretraElement> callback)
        {
            return;
        }

        public void FirmwareUpdateDidEnd()
        {
            return;
        }

        public void FirmwareUpdateWillBegin()
        {
            return;
        }

        public void Reset()
        {
            return;
        }

        /// <summary>
        /// Builds an outgoing frame: a 4-byte identifier in host byte order followed by a payload
        /// chosen by function code. It requires an fnCode in Protocol and a nodeId in Protocol or
        /// InParameters, and returns an empty array when either is missing.
        /// </summary>
        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            transactionId = 0; // CAN frames carry no transactionId, so a default 0 is returned
            List<byte> canFrame = new List<byte>();
            List<byte> requestFrame = new List<byte>();
            canFrame.Clear();

            uint canId = 0;

            try
            {
                if ((ralretraElement.InParameters.Count > 0 || (ralretraElement.Protocol.Count > 0)) && ralretraElement.Protocol.TryGetValue(fnCodeKey, out string? fnCodeHex))
                {
                    if (ralretraElement.InParameters.ContainsKey(nodeIdKey) || ralretraElement.Protocol.ContainsKey(nodeIdKey))
                    {
                        // ValueAsUInt8 limits an InParameters node id to 0-255, and the mask below
                        // keeps only 7 bits, so 130 becomes 2.
                        uint nodeId = (ralretraElement.Protocol.ContainsKey(nodeIdKey)) ? uint.Parse(ralretraElement.Protocol[nodeIdKey]) : ralretraElement.InParameters[nodeIdKey].ValueAsUInt8;
                        uint fnCode = uint.Parse(fnCodeHex);

                        // For example, fnCode 12 and node 5 give (0x0C << 7) = 0x600, then 0x605,
                        // then 0x80000605 once bit 31 is set.
                        canId = (fnCode & fnCodeMask) << fnCodeShift;
                        canId += (nodeId & nodeIdMask);
                        canId |= canOpenMask;

                        canFrame.AddRange(BitConverter.GetBytes(canId));

                        // A connect request without inputs gets eight zero data bytes. 0x0F
                        // matches none of the branches below, so the frame returned is the
                        // identifier plus these eight bytes.
                        if (fnCode == Connect_FnCode && ralretraElement.InParameters.Count == 0)
                        {
                            byte[] nmtModeZeroBytes = new byte[8];

                            canFrame.AddRange(nmtModeZeroBytes);
                        }

                        // Function code 0 is framed as NMT as well as 0x0E.
                        if (fnCode == NMT_FnCode || fnCode == 0x00) // NMT Message Type
                        {
                            FrameNMTMessage(ralretraElement, canFrame);
                        }
                        else if (fnCode == SDORxFnCode || fnCode == SDOTxFnCode) // SDO Message Type
                        {
                            FrameSDOMessage(ralretraElement, requestFrame, canFrame);
                        }
                        else if (IsPDORxFnCode(fnCode) || IsPDOTxFnCode(fnCode)) // PDO Message Type
                        {
                            FramePDOMessage(ralretraElement, requestFrame, canFrame);
                        }
                        else
                        {
                            _log?.Error("Invalid Message Type");
                        }

                        // This is returned even when no branch added a payload, in which case the
                        // frame is just the 4-byte identifier.
                        return canFrame.ToArray();
                    }
                }

                // These diagnostics are logged only when there are inputs. In either case the
                // empty canFrame is returned below.
                if (ralretraElement.InParameters.Count != 0)
                {
                    if (!ralretraElement.Protocol.ContainsKey(fnCodeKey))
                        _log?.Error("ralretraElement is missing fnCode key");

                    if (!(ralretraElement.InParameters.ContainsKey(nodeIdKey) || ralretraElement.Protocol.ContainsKey(nodeIdKey)))
                        _log?.Error("ralretraElement is missing nodeId key");
                }
            }
            catch (Exception e)
            {
                // The exception is logged and then rethrown to the caller.
                _log?.Error(e);
                throw e;
            }

            return canFrame.ToArray();
        }

        public string RalretraStatusMessage()
        {
            // A fixed command string, which InitAsync returns as its only item.
            return "Command.ConnectionStatus()";
        }

        public async Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> ralretraHeaderProtocol, CancellationToken cancel)
        {
            return new List<string>() { RalretraStatusMessage() };
        }

        /// <summary>
        /// Appends a fixed 8-byte NMT payload: the mode from Protocol, the target node, then six
        /// zero bytes. If mode or NMTNodeId is missing, nothing is appended and the frame stays 4
        /// bytes long.
        /// </summary>
        private void FrameNMTMessage(RalretraElement ralretraElement, List<byte> canFrame)
        {
            if (ralretraElement.Protocol.TryGetValue(modeKey, out string? mode) && ralretraElement.InParameters.TryGetValue(NMTNodeIdKey, out RalretraArgument? nmtNodeId))
            {
                byte[] nmtData = new byte[6];

                canFrame.Add(byte.Parse(mode));         // Byte0 - NMT Mode
                canFrame.Add(nmtNodeId.ValueAsUInt8);   // Byte1 - NodeId( 0: means all nodes, 1-127 spacific nodes)
                canFrame.AddRange(nmtData);    // Byte2 - 7 reseved for future use, at the moment messages 2-8 are ignored.
            }
        }

        private void FrameSDOMessage(RalretraElement ralretraElement, List<byte> requestFrame, List<byte> canFrame)
        {
            /**** Reference : CANopen - Basic CANopen Communication (CiA DS-301) - Version 4.2.0 (Page 33) (4.2.3 The Service Data Object (SDO))  *********/
            /***
             *  SCS (Server Command Specifier) Ranges (SDO Response)
             *      (0 - 4)    — Download request specifiers
             *      (5, 6)     - Upload request specifiers 
             *      (7)        — For block segment upload
             *      (5)        — Starts block download
             *      (6)        — Ends block download
             *      (0, 1)     — Ends block upload
             *      (2)        — Indicates upload/download request success
             *      (2)        — Starts block upload
             *      (0x80)     - Signifies abort
             *      
             *  CCS (Client Command Specifier) Ranges (SDO Request)
             *      (1 - 4)    — Download response specifiers
             *      (1 - 4)    — Upload response specifiers
             *      (0)        — Upload response for block segment and download responses for block transfer
             *      (5)        — Response to block download / AND object should be downloaded in this mode
             *      (5)        — Response to block upload
             *      (6)        — Response to block upload
             *      (7)        — Response to block upload

                */

            if (ralretraElement.Protocol.ContainsKey(initBitsKey) && ralretraElement.Protocol.TryGetValue(initBitsKey, out string? initBits))
            {
                // First case, expedited: needs initBits, index and a subindex, and produces
                // exactly 8 bytes. This case wins even when segData is also present.
                if ((ralretraElement.Protocol.Count > 1) && ralretraElement.Protocol.TryGetValue(indexKey, out string? index))
                {

                    if (ralretraElement.Protocol.ContainsKey(subIndexKey) || ralretraElement.InParameters.ContainsKey(subIndexKey))
                    {
                        byte subIndex = ralretraElement.Protocol.ContainsKey(subIndexKey) ? (byte.Parse(ralretraElement.Protocol[subIndexKey])) : ralretraElement.InParameters[subIndexKey].ValueAsUInt8; // Byte3

                        requestFrame.Add(byte.Parse(initBits));  // Byte0 - Frame fnCode/CS

                        ushort idx = ushort.Parse(index);
                        requestFrame.AddRange(BitConverter.GetBytes(idx)); // Byte1 and Byte2
                        requestFrame.Add(subIndex); // Byte3

                        // Inputs are serialized in the order InParameters enumerates them, so that
                        // order decides the byte layout. For example, with index 0x6000, subindex
                        // 1 and one UInt16 input 0x1234, the payload is cs, 0x00, 0x60, 0x01,
                        // 0x34, 0x12, 0x00, 0x00.
                        foreach (KeyValuePair<string, RalretraArgument> pair in ralretraElement.InParameters)
                        {
                            // Parse In parameters other than nodeId & subIndex (Expedited Download)
                            if (!pair.Key.Equals(nodeIdKey) && !pair.Key.Equals(subIndexKey))
                                ParseData(pair.Value, requestFrame);
                        }

                        // More than 8 bytes throws instead of truncating, and the frame is
                        // discarded.
                        if (requestFrame.Count > 8)
                        {
                            _log?.Error("Expedited data exceeds 8 bytes");
                            throw new ArgumentException(" Expedited data exceeds 4 bytes ");
                        }

                        byte expeditedPadBytes = 0;

                        // Zero padding fills the payload up to 8 bytes.
                        while (requestFrame.Count < 8)
                        {                        
                            requestFrame.Add(expeditedPadBytes);
                        }

                        canFrame.AddRange(requestFrame);

                        return;
                    }
                }
                
                // Second case, segmented: the specifier followed by at most 7 segData bytes with
                // no padding. Three data bytes give a 4-byte payload and an 8-byte frame.
                if (ralretraElement.InParameters.TryGetValue(segDataKey, out RalretraArgument? segDataBytes)) // Segmentation writes up to 7 bytes
                {
                    requestFrame.Add(byte.Parse(initBits));  // Byte0 - Frame fnCode/CS

                    //Parsed all the bytes until reching the end of the size(UInt8[MAX])
                    if (segDataBytes.ValueAsByteArray.Length <= 7)
                    {
                        // Take(7) changes nothing here, because the length check above already
                        // caps the data at 7 bytes.
                        requestFrame.AddRange(segDataBytes.ValueAsByteArray.Take(7)); // Parse from Byte1

                        canFrame.AddRange(requestFrame);

                        return;
                    }
                    else
                        throw new ArgumentException(" Segment data exceeds 7 bytes ");
                }
                else if ((ralretraElement.InParameters.Count == 1) && !ralretraElement.InParameters.ContainsKey(dataChunkKey) && !ralretraElement.InParameters.ContainsKey(segDataKey))
                {
                    // Third case: a single input that is not a data field, typically just nodeId,
                    // gives the specifier followed by seven zero bytes. If initBits is present but
                    // none of the three cases applies, nothing is appended and nothing is logged.
                    byte[] expeditedPadBytes = new byte[7];

                    requestFrame.Add(byte.Parse(initBits));  // Byte0 - Frame fnCode/CS
                    requestFrame.AddRange(expeditedPadBytes);

                    canFrame.AddRange(requestFrame);

                    return;
                }
            }
            else
            {
                // Without initBits, only a raw data chunk can be sent. It is appended as is, so
                // the frame can carry more than 8 data bytes.
                if (ralretraElement.InParameters.TryGetValue(dataChunkKey, out RalretraArgument? dataBlkBytes))
                {
                    // Data chunk length must be a multiple of 8 bytes
                    if (dataBlkBytes.ValueAsByteArray.Length >> 3 << 3 == dataBlkBytes.ValueAsByteArray.Length)
                    {
                        // The shift test passes only for multiples of 8: 16 stays 16 and is
                        // accepted, while 20 becomes 16 and is rejected. An empty chunk passes and
                        // adds nothing.
                        requestFrame.AddRange(dataBlkBytes.ValueAsByteArray);

                        canFrame.AddRange(requestFrame);

                        return;
                    }
                    else
                        throw new ArgumentException(" Invalid datachunk size" + dataBlkBytes.ValueAsByteArray.Length.ToString() + " bytes ");
                }

                // Reached only when there is neither initBits nor dataChunk. The frame keeps just
                // its identifier.
                _log?.Error("Error while trying to frame SDO msg");
            }
        }

        /// <summary>
        /// Appends exactly 8 PDO data bytes: either the serialized inputs other than nodeId padded
        /// with zeros, or eight zeros when there is no other input.
        /// </summary>
        private void FramePDOMessage(RalretraElement ralretraElement, List<byte> requestFrame, List<byte> canFrame)
        {
            // Data is framed when there is at least one input besides nodeId.
            // Otherwise the PDO is sent as 8 zero bytes.
            if (ralretraElement.InParameters.Any(p => !p.Key.Equals(nodeIdKey)))
            {
                // The order in which InParameters enumerates its entries decides where each value
                // lands in the payload.
                foreach (KeyValuePair<string, RalretraArgument> pair in ralretraElement.InParameters)
                {
                    // Parse all parameters except nodeId
                    if (!pair.Key.Equals(nodeIdKey))
                        ParseData(pair.Value, requestFrame);
                }

                // Inputs totalling more than 8 bytes throw instead of being cut short.
                if (requestFrame.Count > 8)
                {
                    _log?.Error("data exceeds 8 bytes");
                    throw new ArgumentException(" Data exceeds 8 bytes ");
                }

                byte pdoPadBytes = 0;

                while (requestFrame.Count < 8)
                {
                    requestFrame.Add(pdoPadBytes);
                }
            }
            else
            {
                byte[] pdoPadBytes = new byte[8];

                requestFrame.AddRange(pdoPadBytes);
            }

            canFrame.AddRange(requestFrame);
        }

        private bool IsPDORxFnCode(uint fnCode)// RX PDO by its name from View
        {
            // True for the receive codes 4, 6, 8 and 10.
            return (fnCode == PDO1_RxFnCode) || (fnCode == PDO2_RxFnCode) || (fnCode == PDO3_RxFnCode) || (fnCode == PDO4_RxFnCode);
        }

        private bool IsPDOTxFnCode(uint fnCode)// TX PDO by its name from View
        {
            // True for the transmit codes 3, 5, 7 and 9. The literal 0x09 equals PDO4_TxFnCode.
            return (fnCode == PDO1_TxFnCode) || (fnCode == PDO2_TxFnCode) || (fnCode == PDO3_TxFnCode) || (fnCode == 0x09);
        }

        /// <summary>
        /// Appends one input value to the frame. Multi-byte values are written with
        /// BitConverter.GetBytes in host byte order, the same order that ParseOutputParameters
        /// reads back.
        /// </summary>
        private void ParseData(RalretraArgument data, List<byte> requestFrame)
        {
            try
            {
                switch (data.Type.SimpleType)
                {
                    case RalretraSimpleType.UInt8:
                        requestFrame.Add(data.ValueAsUInt8);
                        break;

                    case RalretraSimpleType.UInt16:
                        requestFrame.AddRange(BitConverter.GetBytes(data.ValueAsUInt16));
                        break;

                    case RalretraSimpleType.UInt32:
                        requestFrame.AddRange(BitConverter.GetBytes(data.ValueAsUInt32));
                        break;

                    case RalretraSimpleType.Int8:
                        // The cast keeps the bit pattern, so -1 is written as 0xFF.
                        requestFrame.Add((byte)data.ValueAsInt8);
                        break;

                    case RalretraSimpleType.Int16:
                        requestFrame.AddRange(BitConverter.GetBytes(data.ValueAsInt16));
                        break;

                    case RalretraSimpleType.Int32:
                        requestFrame.AddRange(BitConverter.GetBytes(data.ValueAsInt32));
                        break;
                    case RalretraSimpleType.UInt64:
                        requestFrame.AddRange(BitConverter.GetBytes(data.ValueAsUInt64));
                        break;

                    case RalretraSimpleType.Int64:
                        requestFrame.AddRange(BitConverter.GetBytes(data.ValueAsInt64));
                        break;

                    // Byte arrays are appended whole. The callers apply their own 8-byte limit
                    // afterwards.
                    case RalretraSimpleType.ByteArray:
                        requestFrame.AddRange(data.ValueAsByteArray);
                        break;

                    default:
                        // Types outside this list throw ArgumentOutOfRangeException. The catch
                        // logs the exception and rethrows it with `throw;`.
                        _log?.Error(" Data Type Typenot yet Implemented/supported by RALRETRA");
                        throw new System.ArgumentOutOfRangeException("Type", data.Type, null);
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                throw;
            }
        }

        /// <summary>
        /// Reads one output value from data at dataIndex and advances dataIndex by its size. Too
        /// few bytes throws ArgumentException. UInt64 and Int64 are not handled here, so they reach
        /// the default branch and throw.
        /// </summary>
        private void ParseOutputParameters(KeyValuePair<string, RalretraArgument> outParam, byte[] data, ref int dataIndex)
        {
            try
            {
                switch (outParam.Value.Type.SimpleType)
                {
                    // A byte array takes everything left in data, so any output parameter
                    // enumerated after it finds no bytes and throws. It also throws when no bytes
                    // remain, since an empty remainder is not allowed.
                    case RalretraSimpleType.ByteArray:
                        if (dataIndex < data.Length)
                        {
                            List<byte> dataList = new List<byte>(data);

                            outParam.Value.Value = (dataList.GetRange(dataIndex, data.Length - dataIndex)).ToArray();

                            dataIndex = data.Length;
                        }
                        else
                        {
                            throw new ArgumentException("Not enough payload data bytes, converting the rest of the data to a byte array failed at: " + dataIndex.ToString());
                        }
                        break;

                    case RalretraSimpleType.UInt8:

                        if (data.Length >= dataIndex + 1)
                        {
                            outParam.Value.Value = data[dataIndex];

                            dataIndex += 1;
                        }
                        else
                        {
                            throw new ArgumentException("Not enough payload data bytes, Extracting UInt8 failed at: " + dataIndex.ToString());
                        }
                        break;

                    case RalretraSimpleType.UInt16:

                        if (data.Length >= dataIndex + 2)
                        {
                            // Both branches yield the host-order value: on a little-endian host
                            // the bytes 0x34, 0x12 give 0x1234. On a big-endian host the manual
                            // form treats the first byte as high, which is that host's own order.
                            if (BitConverter.IsLittleEndian)
                            {
                                outParam.Value.Value = BitConverter.ToUInt16(data, dataIndex);
                            }
                            else
                            {
                                outParam.Value.Value = (ushort)(data[(dataIndex + 1)] + (data[dataIndex] << 8));
                            }

                            dataIndex += 2;
                        }
                        else
                        {
                            throw new ArgumentException("Not enough payload data bytes, Extracting UInt16 failed at: " + dataIndex.ToString());
                        }
                        break;

                    case RalretraSimpleType.UInt32:

                        if (data.Length >= (dataIndex + 4))
                        {
                            if (BitConverter.IsLittleEndian)
                            {
                                outParam.Value.Value = BitConverter.ToUInt32(data, dataIndex);
                            }
                            else
                            {
                                outParam.Value.Value = (uint)data[(dataIndex + 3)] + (uint)(data[(dataIndex + 2)] << 8) +
                                            (uint)(data[(dataIndex + 1)] << 16) + (uint)(data[dataIndex] << 24);
                            }

                            dataIndex += 4;
                        }
                        else
                        {
                            throw new ArgumentException("Not enough payload data bytes, Extracting UInt32 failed at: " + dataIndex.ToString());
                        }
                        break;

                    case RalretraSimpleType.Int8:

                        if (data.Length >= dataIndex + 1)
                        {
                            // Reinterprets the byte as signed, so 0xFF becomes -1.
                            outParam.Value.Value = (sbyte)(data[dataIndex]);

                            dataIndex += 1;
                        }
                        else
                        {
                            throw new ArgumentException("Not enough payload data bytes, Extracting Int8 failed at: " + dataIndex.ToString());
                        }
                        break;
                    case RalretraSimpleType.Int16:

                        if (data.Length >= (dataIndex + 2))
                        {
                            if (BitConverter.IsLittleEndian)
                            {
                                outParam.Value.Value = BitConverter.ToInt16(data, dataIndex);
                            }
                            else
                            {
                                outParam.Value.Value = (short)(data[dataIndex + 1] + (data[dataIndex] << 8));
                            }

                            dataIndex += 2;
                        }
                        else
                        {
                            throw new ArgumentException("Not enough payload data bytes, Extracting Int16 failed at: " + dataIndex.ToString());
                        }
                        break;

                    case RalretraSimpleType.Int32:

                        if (data.Length >= (dataIndex + 4))
                        {
                            if (BitConverter.IsLittleEndian)
                            {
                                outParam.Value.Value = BitConverter.ToInt32(data, dataIndex);
                            }
                            else
                            {
                                outParam.Value.Value = data[dataIndex + 3] + (data[dataIndex + 2] << 8) +
                                            (data[dataIndex + 1] << 16) + (data[dataIndex] << 24);
                            }

                            dataIndex += 4;
                        }
                        else
                        {
                            throw new ArgumentException("Not enough payload data bytes, Extracting Int32 failed at: " + dataIndex.ToString());
                        }
                        break;

                    default:
                        // An unsupported output type is logged with its parameter name and
                        // rejected with an exception.
                        _log?.Error(" Data Type Type of " + outParam.Key + "not yet Implemented/supported by RALRETRA");
                        throw new System.ArgumentOutOfRangeException("Type", outParam.Value.Type, null);
                }
            }
            catch (Exception e)
            {
                _log?.Error(e);
                throw e;
            }
        }
    }
}
