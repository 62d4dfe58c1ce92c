/*
 * Frames requests as binary packets and turns framed replies into responses for the last encoded
 * request. An outgoing packet holds a 0xEA byte, a data-size byte, an optional sub-command byte,
 * an optional two-byte rpc command and the input arguments, then a byte-sum checksum, all wrapped
 * in 0x02 and 0x03. Incoming bytes go to a MessageFinder, whose MessageFound callback passes each
 * frame through a chain of checks: start type, checksum, connect reply, and finally the general
 * reply matched against the active element's subCmd and rpcCmd. Every reply handler reports
 * against the last element passed to RalretraElementToByteArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

#pragma warning disable CS0067

namespace JalveLor.Protocols.ProBatteryProtocol
{
    public class ProBattery : IProtocol
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last request encoded; every reply handler reads it, so a reply that arrives before any
        /// request is encoded finds it null.
        /// </summary>
        private RalretraElement _activeRalretraElement;

        /// <summary>
        /// Assembles frames from incoming bytes and reports each one, with its start type, through
        /// MessageFound.
        /// </summary>
        private readonly MessageFinder _messageFinder = new MessageFinder();

        /// <summary>
        /// Bytes of the most recent frame; each new frame replaces it rather than being appended.
        /// </summary>
        private List<byte> _received = new List<byte>();

        /// <summary>
        /// This subscription is what routes each found frame into ParseMessage.
        /// </summary>
        public ProBattery()
        {
            _messageFinder.MessageFound += MessageFinderOnMessageFound;
        }

        public event EventHandler<ResponseOkArgs> HandleResponse;
        public event EventHandler<ResponseNotOkArgs> HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs> HandleEvent;
        public event EventHandler<Dictionary<string, object>> HandleCustomSettings;
        public event EventHandler<string> SendMessageRequested;
        public event EventHandler<ProtocolLogEventArgs> HandleLogEvent;

        public IEnumerable<byte> Received => _received;

        /// <summary>
        /// The bytes are only handed to the finder; replies are then handled from the MessageFound
        /// callback.
        /// </summary>
        public void Add(byte[] data, RalretraElement pendingRequest)
        {
            _messageFinder.Add(data.ToList());
        }

        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            return false;
        }

        public void ElementFromTransactionId(Func<int, RalretraElement> callback) { }

        public void DeviceDisconnected() { }

        public void FirmwareUpdateWillBegin() { }

        public void FirmwareUpdateDidEnd() { }

        public void PreSend(RalretraElement element) { }

        public void PostSend(RalretraElement element) { }
        
        public string Name() => "ProBattery";

        public void Reset() { }

        public string RalretraStatusMessage() => "Rpc.GetButtonStatus(buttonNo:0)";

        /// <summary>
        /// Fires BreakState true, waits 200 ms, then fires BreakState false. The same dictionary is
        /// reused, so handlers receive one object whose value changes between the calls. If cancel
        /// triggers during the delay, Task.Delay throws and the false setting is never sent. The
        /// returned command is the connect request that RalretraElementToByteArray builds
        /// specially.
        /// </summary>
        public async Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> protocolItems, CancellationToken cancel)
        {
            var settings = new Dictionary<string, object>();
            settings["BreakState"] = true;
            FireHandleCustomSettings(settings);
            await Task.Delay(200, cancel);
            settings["BreakState"] = false;
            FireHandleCustomSettings(settings);

            return new List<string>() { "InitAsync.Connect()" };
        }

        /// <summary>
        /// Connect is sent as a fixed packet; every other element is built by
        /// CreatePayloadFromRalretra and then framed. The element is stored before either path so
        /// the reply can be matched to it.
        /// </summary>
        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            _activeRalretraElement = ralretraElement;
            transactionId = 0; // use default

            // Handle Connect() special case
            if (ralretraElement.Family == "InitAsync" && ralretraElement.Command == "Connect")
            {
                List<byte> connectMessage = new List<byte>();
                connectMessage.Add(0x02); // STX
                connectMessage.Add(0x8b); // connect identifier
                connectMessage.Add(0x00); // data size = 0
                connectMessage.Add(0x01);
                // This byte is the sum of 0x8b, 0x00 and 0x01, the same value CalcChSum would give
                // for those bytes.
                connectMessage.Add(0x8c);
                connectMessage.Add(0x03); // ETX
                return connectMessage.ToArray();
            }

            // Create full RALRETRA command
            var ralretraPayload = CreatePayloadFromRalretra(_activeRalretraElement);
            var payload = new List<byte>();
            payload.AddRange(ralretraPayload);

            // Add checksum and STX/ETX terminator
            AddCrcStartEndToBuffer(payload);

            return payload.ToArray();
        }

        /// <summary>
        /// Reads output parameters from a binary payload in order, advancing an index by the width
        /// of each value. An empty payload sets nothing. Running out of bytes before a parameter
        /// starts throws ArgumentOutOfRangeException, and a multi-byte read past the end throws
        /// from BitConverter. Multi-byte values use BitConverter's machine byte order.
        /// </summary>
        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            // Check for NoRalretraElement
            if (ralretraElement is NoRalretraElement) return;

            int payloadIndex = 0;
            if (payloadIndex >= payload.Length)
                return;

            foreach (RalretraArgument outParameter in ralretraElement.OutParameters.Values)
            {
                if (payloadIndex >= payload.Length)
                    throw new ArgumentOutOfRangeException();

                switch (outParameter.Type.SimpleType)
                {
                    case RalretraSimpleType.Ascii:
                    {
                        string tmp = GetNullTerminatedStringFromBuffer(payload, payloadIndex, outParameter.Length);
                        outParameter.Value = tmp;
                        // A fixed Length skips the whole field; otherwise the string and its zero
                        // terminator are skipped. For example, bytes 41 42 00 give AB and advance
                        // the index by 3.
                        payloadIndex += outParameter.Length > 0 ? outParameter.Length : tmp.Length + 1;
                        break;
                    }

                    case RalretraSimpleType.ByteArray:
                    {
                        byte[] tmp = GetByteArrayFromBuffer(payload, payloadIndex, outParameter.Length);
                        outParameter.Value = tmp;
                        // Advances by the number of bytes actually copied, which can be fewer than
                        // Length at the end of the payload.
                        payloadIndex += tmp.Length;
                        break;
                    }

                    case RalretraSimpleType.Bool:
                    case RalretraSimpleType.UInt8:
                        // Bool stores the raw byte, not a bool value.
                        outParameter.Value = payload[payloadIndex];
                        payloadIndex += 1;
                        break;

                    case RalretraSimpleType.UInt16:
                        outParameter.Value = BitConverter.ToUInt16(payload.ToArray(), payloadIndex);
                        payloadIndex += 2;
                        break;

                    case RalretraSimpleType.UInt32:
                        outParameter.Value = BitConverter.ToUInt32(payload.ToArray(), payloadIndex);
                        payloadIndex += 4;
                        break;

                    case RalretraSimpleType.UInt64:
                        outParameter.Value = BitConverter.ToUInt64(payload.ToArray(), payloadIndex);
                        payloadIndex += 8;
                        break;
                    case RalretraSimpleType.Int8:
                        outParameter.Value = (sbyte)payload[payloadIndex];
                        payloadIndex += 1;
                        break;

                    case RalretraSimpleType.Int16:
                        outParameter.Value = BitConverter.ToInt16(payload.ToArray(), payloadIndex);
                        payloadIndex += 2;
                        break;

                    case RalretraSimpleType.Int32:
                        outParameter.Value = BitConverter.ToInt32(payload.ToArray(), payloadIndex);
                        payloadIndex += 4;
                        break;

                    case RalretraSimpleType.Int64:
                        outParameter.Value = BitConverter.ToInt64(payload.ToArray(), payloadIndex);
                        payloadIndex += 8;
                        break;

                    case RalretraSimpleType.UnixTime:
                        outParameter.Value = BitConverter.ToUInt32(payload.ToArray(), payloadIndex);
                        payloadIndex += 4;
                        break;

                    case RalretraSimpleType.RoboticsVersion:
                        outParameter.Value = BitConverter.ToUInt16(payload.ToArray(), payloadIndex);
                        payloadIndex += 2;
                        break;


                    default:
                        throw new ArgumentOutOfRangeException(nameof(outParameter.Type), outParameter.Type, null);
                }
            }
        }
        protected virtual void FireHandleResponse(ResponseOkArgs e)
        {
            HandleResponse?.Invoke(this, e);
        }
        protected virtual void FireHandleCustomSettings(Dictionary<string, object> e)
        {
            HandleCustomSettings?.Invoke(this, e);
        }
        protected virtual void FireHandleResponseNotOk(ResponseNotOkArgs e)
        {
            HandleResponseNotOk?.Invoke(this, e);
        }
        /// <summary>
        /// Stores the frame for Received before parsing, so it is set even when parsing rejects the
        /// frame.
        /// </summary>
        private void MessageFinderOnMessageFound(object sender, MessageFoundArgs args)
        {
            _received = args.Bytes;
            ParseMessage(args.Bytes, args.StartType);
        }

        /// <summary>
        /// Parses protocol values written either as 0x-prefixed hex or as decimal, so 0x1A and 26
        /// both give 26. Only a lowercase 0x prefix is recognised; any other text is read in base
        /// 10, where Convert throws FormatException on non-digits.
        /// </summary>
        private int SubCmdAsInt(string subCmd)
        {
            // Handle both hex and decimal values
            if (subCmd.StartsWith("0x"))
            {
                return  Convert.ToInt32(subCmd, 16);
            }
            
            return Convert.ToInt32(subCmd, 10);

        }  
        
        /// <summary>
        /// Each check returns true when it has fully handled the frame, so the order sets
        /// precedence. Special start types come first, then the checksum, which the connect reply
        /// must also pass, then the connect reply, and last ordinary replies.
        /// </summary>
        private void ParseMessage(List<byte> bytes, StartType startType)
        {
            if (HandleStartType(bytes, startType)) return;

            if (HandleCrc(bytes)) return;

            if (HandleCommandInit(bytes)) return;

            HandleMessage(bytes);

        }
        
        /// <summary>
        /// Byte 2 is the command. When it is 0xBB, bytes 3 and 4 hold an rpc command stored low
        /// byte first and the payload starts at 5; otherwise the payload starts at 3. The last byte
        /// is the checksum and is left out of the payload. For example, [h, n, 0x20, 0x07, 0x00,
        /// cs] with subCmd 0x20 gives len 6-1-3 = 2 and payload 07 00.
        /// </summary>
        private void HandleMessage(List<byte> bytes) {
            
            bool rpc = bytes[2] == 0xBB;

            int payloadStart;
            byte cmd;
            
            ushort rpcCmd = 0;

            if (rpc) {
                cmd = 0xBB;
                rpcCmd = HandleRpc(bytes);
                payloadStart = 5;
            }
            else
            {
                cmd = bytes[2];
                payloadStart = 3;
            }

            // For rpc replies, the element's subCmd must itself be 0xBB, because cmd is compared
            // against it.
            bool match = SubCmdAsInt(_activeRalretraElement.Protocol["subCmd"]) == cmd;
            
            if (rpc) {
                match = match && SubCmdAsInt(_activeRalretraElement.Protocol["rpcCmd"]) == rpcCmd;
            }

            // A mismatched frame is logged and dropped without firing any event.
            if (!match) {
                _logger.Warn("Unmatched sumCmd. Expected: {0} Actual {1}", _activeRalretraElement.Protocol["subCmd"], cmd);
                return;
            }

            var len = bytes.Count - 1 - payloadStart;
            var payload = new byte[len];
            Buffer.BlockCopy(bytes.ToArray(), payloadStart, payload, 0, len);

            ByteArrayToRalretraElement(_activeRalretraElement, payload);
            FireHandleResponse(new ResponseOkArgs()
            {
                Element = _activeRalretraElement,
                RawMessage = bytes.ToArray()
            });
        }

        /// <summary>
        /// Applies only while the active element is the connect request. Its reply must start with
        /// the same 0x8b identifier that was sent, and byte 1 is decoded as a one-byte payload into
        /// the output parameters.
        /// </summary>
        private bool HandleCommandInit(List<byte> bytes)
        {
            // Significantly differs from other messages?
            if (_activeRalretraElement.Family == "InitAsync" && _activeRalretraElement.Command == "Connect")
            {
                if (bytes[0] != 0x8b)
                {
                    FireHandleResponseNotOk(new ResponseNotOkArgs()
                    {
                        Element = _activeRalretraElement,
                        RawMessage = bytes.ToArray(),
                        Error = $"RALRETRA command Init.Connect was not identified as such. ({bytes[0]})"
                    });
                    return true;
                }

                var result = bytes[1];

                ByteArrayToRalretraElement(_activeRalretraElement, new[] {result});
                FireHandleResponse(new ResponseOkArgs()
                {
                    Element = _activeRalretraElement,
                    RawMessage = bytes.ToArray()
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sums every byte except the last and compares the result with the last byte. On a
        /// mismatch it reports the error and returns true, so parsing stops.
        /// </summary>
        private bool HandleCrc(List<byte> bytes)
        {
            // remove crc
            var all = new List<byte>(bytes);
            all.RemoveAt(all.Count - 1);

            var chSum = CalcChSum(all);

            // Check accuracy of checksum
            if (chSum != bytes.Last())
            {
                _logger.Warn("Incorrect checksum. Expected: {0} Actual {1}", chSum, bytes.Last());

                FireHandleResponseNotOk(new ResponseNotOkArgs()
                {
                    Element = _activeRalretraElement,
                    Error = "CRC error",
                    RawMessage = bytes.ToArray()
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// ACK and DLE frames count as success without decoding any output parameters. ENQ, NACK
        /// and CAN become failures with a description, and None leaves the frame to the later
        /// checks. Any other start type throws.
        /// </summary>
        private bool HandleStartType(List<byte> bytes, StartType startType)
        {
            switch (startType)
            {
                case StartType.ENQ:

                    // Correct syntax, but either no handler for command or false parameters
                    FireHandleResponseNotOk(new ResponseNotOkArgs()
                    {
                        Element = _activeRalretraElement,
                        Error = $"ENQ: Correct syntax but either no handler for command or false parameters.",
                        RawMessage = bytes.ToArray()
                    });
                    return true;

                case StartType.ACK:
                case StartType.DLE:

                    FireHandleResponse(new ResponseOkArgs()
                    {
                        Element = _activeRalretraElement,
                        RawMessage = bytes.ToArray()
                    });
                    return true;

                case StartType.NACK:

                    FireHandleResponseNotOk(new ResponseNotOkArgs()
                    {
                        Element = _activeRalretraElement,
                        Error = $"NACK: Protocol timeout - no ETX - checksum error - not a battery command.",
                        RawMessage = bytes.ToArray()
                    });
                    return true;

                case StartType.CAN:

                    FireHandleResponseNotOk(new ResponseNotOkArgs()
                    {
                        Element = _activeRalretraElement,
                        Error = $"CAN: No STX.",
                        RawMessage = bytes.ToArray()
                    });
                    return true;
                
                // No handler, fall through to other handlers
                case StartType.None:
                    return false;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(startType), startType, null);
            }
        }
        
        /// <summary>
        /// Reads bytes 3 and 4 low byte first, so 0x02 followed by 0x01 gives 0x0102 = 258.
        /// </summary>
        private ushort HandleRpc(List<byte> bytes)
        {
            return (ushort)(bytes[4] * 256 + bytes[3] );
        }
        
        /// <summary>
        /// Byte addition wraps modulo 256, so 0xEA + 0x04 + 0x20 = 0x10E becomes 0x0E.
        /// </summary>
        private byte CalcChSum(List<byte> bytes)
        {
            byte checksum = 0;
            for (int i = 0; i < bytes.Count; i++)
            {
                checksum += bytes[i];
            }

            return checksum;
        }

        /// <summary>
        /// The checksum is taken before STX is inserted and ETX is appended, so neither framing
        /// byte is part of the sum.
        /// </summary>
        private void AddCrcStartEndToBuffer(List<byte> buffer)
        {
            byte chs = CalcChSum(buffer);
            
            // add chs 
            buffer.Add(chs);

            // add stx to front and ETX to end of message.
            buffer.Insert(0, 0x02);
            buffer.Add(0x03);
        }

        /// <summary>
        /// Lays out 0xEA, a size byte and the data. The data is the optional subCmd byte, an
        /// optional two-byte rpcCmd and the input arguments. For example, subCmd 0x20, rpcCmd
        /// 0x0102 and a UInt8 argument 5 give EA 04 20 02 01 05 on a little-endian machine. The
        /// size is cast to a byte, so data longer than 255 bytes wraps.
        /// </summary>
        private byte[] CreatePayloadFromRalretra(RalretraElement ralretraElement)
        {
            var payload = new List<byte>();

            var raw = new List<byte>();
            var data = new List<byte>();
            
            raw.Add(0xEA);

            // An empty subCmd leaves the command byte out entirely.
            if (!string.IsNullOrEmpty(ralretraElement.Protocol["subCmd"]))
            {
                byte subCmdD = (byte)SubCmdAsInt(ralretraElement.Protocol["subCmd"]);
                data.Add(subCmdD);
            }

            var rpcCmd = "";
            // rpcCmd is optional; when present, it is cut to 16 bits and written in BitConverter's
            // machine byte order.
            if (ralretraElement.Protocol.TryGetValue("rpcCmd", out rpcCmd))
            {
                ushort rpcCmdU = (ushort)SubCmdAsInt(rpcCmd);
                data.AddRange(BitConverter.GetBytes(rpcCmdU));
            }
            
            AddArgumentsToData(ralretraElement, data);
            
            // DataSize needs to be updated to reflect actual size. Need to recalc after all arguments have been added.
            raw.Add((byte)data.Count);
            
            raw.AddRange(data);
            
            payload.AddRange(raw);

            return payload.ToArray();
        }

        private void AddArgumentsToData(RalretraElement ralretraElement, List<byte> data)
        {
            foreach (var arg in ralretraElement.InParameters.Values)
            {
                AddArgumentToData(data, arg);
            }
        }

        /// <summary>
        /// Ascii strings are written with no terminator or length prefix, Bool is written from
        /// ValueAsUInt8, and a type with no case adds no bytes.
        /// </summary>
        private void AddArgumentToData(List<byte> data, RalretraArgument arg)
        {
            switch (arg.Type.SimpleType)
            {
                case RalretraSimpleType.Ascii:
                    string value = arg.ValueAsString;
                    data.AddRange(System.Text.Encoding.ASCII.GetBytes(value));
                    break;

                case RalretraSimpleType.ByteArray:
                    data.AddRange(arg.ValueAsByteArray);
                    break;

                case RalretraSimpleType.Bool:
                    data.Add(arg.ValueAsUInt8);
                    break;

                case RalretraSimpleType.UInt8:
                    data.Add(arg.ValueAsUInt8);
                    break;

                case RalretraSimpleType.UInt16:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt16));
                    break;

                case RalretraSimpleType.UInt32:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt32));
                    break;

                case RalretraSimpleType.UInt64:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt64));
                    break;
                case RalretraSimpleType.Int8:
                    data.Add((byte)arg.ValueAsInt8);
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

                case RalretraSimpleType.UnixTime:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt32));
                    break;

                case RalretraSimpleType.RoboticsVersion:
                    data.AddRange(BitConverter.GetBytes(arg.ValueAsUInt16));
                    break;
                
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Size 0 means read up to the first zero byte; if there is none, size stays 0 and the
        /// result is empty. Size -1 means read to the end of the buffer. Any other size reads at
        /// most that many bytes and still stops early at a zero byte or the end of the buffer. Each
        /// byte becomes the char with the same code.
        /// </summary>
        private string GetNullTerminatedStringFromBuffer(byte[] buffer, int index, int size)
        {
            string result = "";
            if (size == 0)
            {
                // Null terminated string inside a fixed with parameter.
                for (int i = index; i < buffer.Length; i++)
                {
                    if (buffer[i] == 0)
                    {
                        size = i - index;
                        break;
                    }
                }
            }
            if (size == -1)
            {
                // No fixed length, just grab rest of parameter.
                size = buffer.Length - index;
            }

            for (int i = index; i < index + size; i++)
            {
                if (i >= buffer.Length)
                    return result;

                byte b = buffer[i];
                if (b == 0)
                    return result;

                result += (char) b;
            }

            return result;
        }

        /// <summary>
        /// Copies up to size bytes starting at index and returns fewer if the buffer ends first; a
        /// size of 0 or less yields an empty array.
        /// </summary>
        private byte[] GetByteArrayFromBuffer(byte[] buffer, int index, int size)
        {
            var result = new List<byte>();

            for (int i = index; i < index + size; i++)
            {
                if (i >= buffer.Length)
                    return result.ToArray();

                result.Add(buffer[i]);
            }

            return result.ToArray();
        }
    }
}
