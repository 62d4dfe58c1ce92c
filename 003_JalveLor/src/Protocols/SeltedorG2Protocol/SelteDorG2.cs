/*
 * Implements IProtocol for a simple request and response exchange. RalretraElementToByteArray
 * stores the element as active and encodes it with AddPayload as the byte 15, a two-byte opcode
 * and an optional 16-bit argument. Incoming bytes pass through Add into HandleByte, which waits
 * for a byte 15 and collects it plus four more. It then hands those five bytes to
 * ByteArrayToRalretraElement, which fills the first output parameter and raises HandleResponse. A
 * reply is always applied to the element encoded last. Of the events, only HandleResponse is
 * raised here, and most other interface members do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Protocols.SeltedorG2Protocol
{
    public class SelteDorG2 : IProtocol
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private RalretraElement _activeRalretraElement;
        private List<byte> _messageBuffer;

        public SelteDorG2()
        {
            _messageBuffer = new List<byte>();
        }

        public event EventHandler<ResponseOkArgs> HandleResponse;
        public event EventHandler<ResponseNotOkArgs> HandleResponseNotOk;
        public event EventHandler<ProtocolEventArgs> HandleEvent;
        public event EventHandler<Dictionary<string, object>> HandleCustomSettings;
        public event EventHandler<string> SendMessageRequested;
        public event EventHandler<ProtocolLogEventArgs> HandleLogEvent;

        public string Name()
        {
            return "SeltedorG2";
        }

        public void Reset()
        {
        }

        public string RalretraStatusMessage()
        {
            return "G2.GetBatVolt()";
        }

        /// <summary>
        /// No setup is needed; this completes at once with an empty list.
        /// </summary>
        public Task<List<string>> InitAsync(IAlleZo device, Dictionary<string, string> ralretraHeaderProtocol, CancellationToken cancel)
        {
            // DO nothing
            return Task.FromResult(new List<string>());
        }

        public byte[] RalretraElementToByteArray(RalretraElement ralretraElement, out int transactionId)
        {
            // Stored for the reply path: HandleByte applies the next five-byte reply to whichever
            // element was encoded last.
            _activeRalretraElement = ralretraElement;
            // The transaction id is always 0, since replies are not matched by id.
            transactionId = 0;

            return AddPayload(ralretraElement);
        }

        public void ByteArrayToRalretraElement(RalretraElement ralretraElement, byte[] payload)
        {
            switch (ralretraElement)
            {
                // A NoRalretraElement gets no response event.
                case NoRalretraElement _:
                    return;

                default:
                    {
                        // Elements without output parameters still get a response event carrying
                        // the raw bytes.
                        if (ralretraElement.OutParameters.Values.Count <= 0)
                        {
                            FireHandleResponse(new ResponseOkArgs() { Element = _activeRalretraElement, RawMessage = payload });
                            break;
                        }

                        var argValue = ralretraElement.OutParameters.Values.First();
                        switch (argValue.Type.SimpleType)
                        {

                            case RalretraSimpleType.UInt16:
                                // The value is read in the big-endian order AddPayload writes.
                                argValue.Value = (ushort)((payload[3] << 8) | payload[4]);
                                break;

                            default:
                                // Any output type other than UInt16 throws, and no response event
                                // is raised.
                                throw new ArgumentOutOfRangeException("Type", argValue.Type, null);
                        }

                        FireHandleResponse(new ResponseOkArgs() { Element = _activeRalretraElement, RawMessage = payload });
                        break;
                    }
            }
        }

        public void Add(byte[] data, RalretraElement pending)
        {
            foreach (var c in data)
            {
                HandleByte(c);
            }
        }

        public bool DoRalretraElementMatchEvent(RalretraElement element, string eventId)
        {
            // The msgType entry is parsed as decimal and compared with the event id as a number,
            // so 07 matches 7.
            var messageType = Convert.ToInt32(element.Protocol["msgType"], 10);
            var eventType = Convert.ToInt32(eventId);

            return messageType == eventType;
        }

        public void ElementFromTransactionId(Func<int, RalretraElement> callback)
        {
            // Do nothing.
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

        public void PreSend(RalretraElement element)
        {
        }

        public void PostSend(RalretraElement element)
        {
        }

        protected virtual void FireHandleResponse(ResponseOkArgs e)
        {
            HandleResponse?.Invoke(this, e);
        }

        private byte[] AddPayload(RalretraElement ralretraElement)
        {
            var payload = new List<byte>();
            // Every request starts with the byte 15, the same byte HandleByte waits for in
            // replies.
            payload.Add(15);
            if (ralretraElement.Protocol.ContainsKey("msgType"))
            {
                int opcode;
                // A msgType that is not an integer is logged and the parse exception is rethrown
                // unchanged.
                try
                {
                    opcode = int.Parse(ralretraElement.Protocol["msgType"]);
                }
                catch
                {
                    _logger.Warn("Incorrect msgType. Could not parse to int");
                    throw;
                }

                // The opcode's high byte drops bit 15, leaving that bit for the length flag set
                // below; e.g. msgType 300 gives bytes 0x01 and 0x2C.
                payload.Add((byte)((opcode & 0x7F00) >> 8));
                payload.Add((byte)(opcode));
                if (ralretraElement.InParameters.Values.Count <= 0)
                {
                    // No Set-parameter. Fill with zeroes
                    payload.Add((byte)0);
                    payload.Add((byte)0);
                    return payload.ToArray();
                }

                // Set first bit if message length is set
                payload[1] |= 0x80;
                if (ralretraElement.InParameters.Values.Count > 1)
                {
                    // Extra parameters are only logged; just the first one is sent.
                    _logger.Warn("The SeltedorG2 protocol only supports one paramter.");
                }

                var argValue = ralretraElement.InParameters.Values.First();
                if (argValue.Type.SimpleType == RalretraSimpleType.UInt16)
                {
                    // The argument is written high byte first, e.g. 1000 gives 0x03 and 0xE8.
                    payload.Add((byte)(argValue.ValueAsUInt16 >> 8));
                    payload.Add((byte)(argValue.ValueAsUInt16 & 0xFF));
                }
            }
            else
            {
                // No opcode, get the first input parameter;
                if (ralretraElement.InParameters.Values.Count <= 0)
                {
                    _logger.Warn($"No parameters.");
                    throw new JalveLorException("No parameters in ralretra message.");
                }

                // Without msgType, the first input parameter's value is the opcode and the second
                // one, if present, is the argument.
                var opcode = ralretraElement.InParameters.Values.First().ValueAsUInt16;
                payload.Add((byte)((opcode & 0x7F00) >> 8));
                payload.Add((byte)(opcode & 0x00FF));
                // A lone opcode parameter gets two zero bytes and no length flag, as in the
                // msgType path.
                if (ralretraElement.InParameters.Values.Count == 1)
                {
                    payload.Add((byte)0);
                    payload.Add((byte)0);
                    return payload.ToArray();
                }

                // The length flag is set only when an argument follows the opcode.
                payload[1] |= 0x80;

                // Set first bit if message length is set
                var argValue = ralretraElement.InParameters.Values.ElementAt(1);
                if (argValue.Type.SimpleType == RalretraSimpleType.UInt16)
                {
                    payload.Add((byte)(argValue.ValueAsUInt16 >> 8));
                    payload.Add((byte)(argValue.ValueAsUInt16 & 0xFF));
                }
            }

            return payload.ToArray();
        }

        private void HandleByte(byte b)
        {
            // Once a 15 has started a reply, every byte is collected, including further 15s, until
            // five are held.
            if (_messageBuffer.Count > 0)
            {
                _messageBuffer.Add(b);
                if (_messageBuffer.Count > 4)
                {
                    ByteArrayToRalretraElement(_activeRalretraElement, _messageBuffer.ToArray());
                    // Clearing after each reply lets the next byte 15 start a new one.
                    _messageBuffer.Clear();
                }

                return;
            }

            // Bytes before a start byte of 15 are dropped.
            if (b == 15)
            {
                _messageBuffer.Add(b);
            }
        }
    }
}
