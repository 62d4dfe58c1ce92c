/*
 * Rebuilds bus frames from byte chunks and sorts them. Add appends a chunk and scans it:
 * startOfFrame restarts the raw frame, endOfFrame closes it and other bytes accumulate, so a frame
 * can span several Add calls. A closed frame is unescaped and then dropped if it is shorter than 8
 * bytes, or logged as an echo if byte 1 is serviceDevice. If instead byte 0 is serviceDevice and
 * the checksum over all its bytes is zero, it is raised as a master request, or as a reboot or
 * test-mode notice as well as MessageFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NLog;

namespace JalveLor.Wheeled.BeldedorBusTranseiver
{
    public class MessageFinder
    {
        public event EventHandler<byte[]> MessageFound;
        public event EventHandler MasterSetToTestMode;
        public event EventHandler MasterRebooted;
        public event EventHandler<byte[]> MasterRequestReceived;

        private readonly Checksum _checksum = new Checksum();
        private readonly List<byte> _messageBuffer = new List<byte>();
        /// <summary>
        /// Bytes since the last startOfFrame. They are kept across Add calls until an end marker or
        /// a new start marker arrives.
        /// </summary>
        private readonly List<byte> _rawMessage = new List<byte>();
        private List<byte> _message = new List<byte>();
        /// <summary>
        /// Set by Reset and acted on at the next Add, so all three buffers are cleared on the
        /// thread that calls Add.
        /// </summary>
        private bool _resetRequested;
        private readonly ILogger _log;

        //Protocol manual section 3.5.1.2
        public const byte startOfFrame = 0x7F;
        public const byte endOfFrame = 0x7E;
        public const byte dataLinkEscape = 0x7D;
        /// <summary>
        /// XOR mask applied, during unescaping, to the byte that follows dataLinkEscape.
        /// </summary>
        public const byte byteModifier = 0x20;
        public const byte rebootCmd = 0x03;
        public const byte testModeCmd = 0x20;
        public const byte requestCommand = 0x10;
        public const byte noRequest = 0x12;
        public const byte noRequestVoltron = 0x10;
        public const byte serviceDevice = 0x60;

        public MessageFinder(ILogger log = null)
        {
            _log = log;
        }

        private void FireMessageFound(byte[] e)
        {
            MessageFound?.Invoke(this, e);
        }

        private void FireMasterRequestReceived(byte[] e)
        {
            MasterRequestReceived?.Invoke(this, e);
        }

        private void FireMasterSetToTestMode()
        {
            MasterSetToTestMode?.Invoke(this, EventArgs.Empty);
        }

        private void FireMasterRebooted()
        {
            MasterRebooted?.Invoke(this, EventArgs.Empty);
        }

        public void Add(List<byte> bytes)
        {
            if (_resetRequested)
            {
                _messageBuffer.Clear();
                _rawMessage.Clear();
                _message.Clear();
                _resetRequested = false;
            }

            _messageBuffer.AddRange(bytes);
            FindMessage();
            // The bytes of the chunk are consumed in each call; only the partial frame in
            // _rawMessage carries over to the next one.
            _messageBuffer.Clear();
        }

        public void Reset()
        {
            _resetRequested = true;
        }

        private void FindMessage()
        {
            foreach (var byTe in _messageBuffer)
            {
                // A start marker discards any partial frame before it, so a frame without an end
                // marker is lost when the next frame starts.
                if (byTe == startOfFrame)
                {
                    _rawMessage.Clear();
                }
                else if (byTe == endOfFrame)
                {
                    // Unescaping waits until the whole frame is in, so an escape byte and the byte
                    // it modifies may arrive in different chunks.
                    _message = RxPacketOutOfRawPacket(_rawMessage);
                    _rawMessage.Clear();
                    // At least 8 bytes covers every index read below, up to 6, plus the two
                    // trailing check bytes, the same length as the transceiver's 8-byte no-request
                    // body.
                    if (_message.Count >= 8)
                    {
                        // Frames with serviceDevice at byte 1, such as the transceiver's own
                        // no-request reply read back from the bus, are logged and dropped without
                        // a checksum check. Frames that match neither index are dropped without a
                        // log.
                        if (_message[1] == serviceDevice) // ECHO
                        {
                            _log?.Info($"ECHO: Message being sent to the node successfully. Command: {_message[2]}");
                            _message.Clear();
                        }
                        else if (_message[0] == serviceDevice) // msg from slave node
                        {
                            // The initial 0xFF is overwritten. Over a frame that ends with its
                            // check bytes, a correct sum is zero.
                            ushort checkSumResult = 0xFF;
                            _checksum.CalcCheckSum(_message.ToArray(), _message.Count, ref checkSumResult);
                            if (checkSumResult == 0) // possible success of checksum
                            {
                                // Analyze if the message is Master Request or Test mode enabled
                                // Fire Event for MasterRequest based on Master Request Message Received
                                if (IsMasterRequestReceived(_message))
                                {
                                    _log?.Trace("MasterRequest: Request Received");
                                    FireMasterRequestReceived(_message.ToArray());
                                }
                                else if (IsMasterRebooted(_message))
                                {
                                    FireMasterRebooted();
                                }
                                else if (IsMasterSetToTestMode(_message))
                                {
                                    _log?.Trace("Recieved Tests Mode Reply");
                                    FireMasterSetToTestMode();
                                }

                                // A master request goes only to MasterRequestReceived, while
                                // reboot, test-mode and every other valid frame also reach
                                // MessageFound.
                                if (!IsMasterRequestReceived(_message))
                                {
                                    FireMessageFound(_message.ToArray());
                                }
                            }
                            else
                                _log?.Error($"Unexpected Checksum, message: {ByteArrayToString(_message.ToArray())}, command: {_message[2]}, Checksum: {checkSumResult}");
                        }
                    }
                    else
                    {
                        _log?.Error($"Unexpected message length, Length: {_message.Count}");
                    }
                }
                else
                {
                    _rawMessage.Add(byTe);
                }
            }
        }

        /// <summary>
        /// In each of these checks byte 2 is the command; reboot and test mode also need 0xFF at
        /// byte 6.
        /// </summary>
        private bool IsMasterRequestReceived(List<byte> message)
        {
            return message[2] == requestCommand;
        }

        private bool IsMasterRebooted(List<byte> message)
        {
            return (message[2] == rebootCmd) && (message[6] == 0xFF);
        }

        private bool IsMasterSetToTestMode(List<byte> message)
        {
            return (message[2] == testModeCmd) && (message[6] == 0xFF);
        }

        /// <summary>
        /// An escape byte is removed and the next byte is XORed with 0x20; for example, 7D 5F
        /// becomes 7F. A trailing escape with no byte after it is dropped.
        /// </summary>
        private List<byte> RxPacketOutOfRawPacket(List<byte> rawPacket)
        {
            // Works on a copy, so removing escape bytes does not change the caller's list. After
            // RemoveAt, index i already points at the escaped byte, which is XORed and added.
            var rawPacketCopy = new List<byte>(rawPacket);
            var parsedMsg = new List<byte>();
            for (var i = 0; i < rawPacketCopy.Count; i++)
            {
                if (rawPacketCopy[i] == dataLinkEscape)
                {
                    rawPacketCopy.RemoveAt(i);
                    if (i >= rawPacketCopy.Count)
                        break;
                    parsedMsg.Add((byte)(rawPacketCopy[i] ^ byteModifier));
                }
                else
                {
                    parsedMsg.Add(rawPacketCopy[i]);
                }
            }

            return parsedMsg;
        }

        /// <summary>
        /// Same hex format as the transceiver: upper-case pairs, each followed by a space.
        /// </summary>
        private string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
            {
                hex.AppendFormat("{0:X2} ", b);
            }

            return hex.ToString();
        }
    }
}
