/*
 * Byte-by-byte state machine that MessageFinder drives to find frame boundaries. Each CheckByte
 * consumes one byte and returns the state for the next byte, either itself or a new instance, so
 * per-frame counters start fresh whenever a state is created. After the start byte 2, the next
 * byte picks one of three layouts: a linked packet with a checksummed header, a two-byte length,
 * or a message type followed by a one-byte length. Each layout ends in a counted ReadState and
 * then a check for the end byte 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Protocols.Seltedor
{
    internal abstract class MessageState
    {
        public abstract MessageState CheckByte(byte value);
    }

    internal class SearchState : MessageState
    {
        public override MessageState CheckByte(byte value)
        {
            if (value == 2)
            {
                return new ExtendedProtocolState();
            }

            return this;
        }
    }

    internal class ReadState : MessageState
    {
        private readonly int _readSize;
        private int _bytesRead;

        public ReadState(int readSize)
        {
            _readSize = readSize;
        }

        public override MessageState CheckByte(byte value)
        {
            // MessageEndState is returned on the byte that brings the count to the read size, so
            // the next byte must be the end byte. A size of 0 or less still consumes one byte.
            _bytesRead++;

            if (_bytesRead >= _readSize)
            {
                return new MessageEndState();
            }

            return this;
        }
    }

    internal class LinkManagerState : MessageState
    {
        private readonly List<byte> _header = new List<byte>();
        private int _byteCount;
        private UInt16 _length;

        public override MessageState CheckByte(byte value)
        {
            _byteCount++;

            switch (_byteCount)
            {
                case 1:
                    {
                        _header.Add(value);
                        // The length is little-endian: first byte low, second high, e.g. 0x10 then
                        // 0x01 gives 272.
                        _length = value;
                        break;
                    }

                case 2:
                    {
                        _header.Add(value);
                        _length += (UInt16)(value << 8);
                        break;
                    }

                // Two addresses and a channel after which there's a packet type byte
                // 3rd or 4th byte is device address and 5th or 6th is channel number
                // 7th byte is the packet type
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    {
                        _header.Add(value);
                        break;
                    }

                case 8:
                    // Received checksum
                    {
                        // Calculate header checksum
                        _header.Insert(0, LinkManagerEncoder.LinkedPacketType);
                        var checksum = Checksum.CalcCrc8(_header.ToArray(), 0, _header.Count - 1);
                        _header.Add(value);

                        if (checksum != value)
                        {
                            // No checksum match
                            return new SearchState();
                        }

                        // Checksum is OK, proceed with packet
                        if (_header.Count != 9)
                        {
                            return new SearchState();
                        }

                        // The body count is the length minus 7, e.g. length 20 reads 13 bytes
                        // before the end byte is expected.
                        return new ReadState(_length - 6 - 1);
                    }
            }
            return this;
        }
    }

    internal class ExtendedProtocolState : MessageState
    {
        public override MessageState CheckByte(byte value)
        {
            // Checked before the high-bit rule, so this type byte always selects the linked
            // layout.
            if (value == LinkManagerEncoder.LinkedPacketType)
            {
                return new LinkManagerState();
            }

            if ((value & 0x80) == 0x80)
            {
                return new MessageLengthState();
            }

            // Any other byte is the first message type byte, so it goes straight to a new
            // MessageTypeState rather than waiting for the next byte.
            return new MessageTypeState().CheckByte(value);
        }
    }

    internal class MessageLengthState : MessageState
    {
        private int _byteCount;
        private byte _firstByte;

        public override MessageState CheckByte(byte value)
        {
            _byteCount++;

            switch (_byteCount)
            {
                case 1:
                    _firstByte = value;
                    break;

                case 2:
                    // Little-endian length minus one, e.g. 0x05 then 0x00 reads 4 more bytes.
                    return new ReadState(value * 256 + _firstByte - 1);
            }
            return this;
        }
    }

    internal class DataLengthState : MessageState
    {
        public override MessageState CheckByte(byte value)
        {
            // One more than the length byte, e.g. 3 reads 4 bytes before the end byte is expected.
            return new ReadState(value + 1);
        }
    }

    internal class MessageTypeState : MessageState
    {
        /// <summary>
        /// Set when the first type byte has its high bit, so one more type byte comes before the
        /// length byte.
        /// </summary>
        private bool _twoBytes;

        public override MessageState CheckByte(byte value)
        {
            if (_twoBytes)
            {
                return new DataLengthState();
            }

            if ((value & 0x80) == 0x80)
            {
                _twoBytes = true;
                return this;
            }

            return new DataLengthState();
        }
    }

    internal class MessageEndState : MessageState
    {
        public override MessageState CheckByte(byte value)
        {
            if (value == 3)
            {
                return new MessageFoundState();
            }

            // Any other byte abandons the frame.
            return new SearchState();
        }
    }

    internal class MessageFoundState : MessageState
    {
        public override MessageState CheckByte(byte value)
        {
            // End marker; MessageFinder swaps it for SearchState as soon as it appears.
            return this;
        }
    }
}
