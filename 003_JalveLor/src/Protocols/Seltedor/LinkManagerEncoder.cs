using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using JalveLor.Linking;
using JalveLor.RalretraParser;
using NLog;
using System.Collections.Concurrent;
using System.Buffers;

namespace JalveLor.Protocols.Seltedor
{
    public class LinkManagerEncoder
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public const int PacketSizeTypeSize = 2;
        public const byte LinkedPacketType = 0xfd;
        /// <summary>
        /// Counted from the packet type byte: type 1 + length 2 + channel 4 + ctrl 1 + header CRC 1
        /// = 9. With the STX at index s, the first payload byte is therefore at s + 10.
        /// </summary>
        public const int LinkedPacketTypeHeaderSize = 9; // Everything before the payload part
        public const byte BroadcastPacketType = 0xfc; // New broadcast packet type
        public const int PayloadTypeSeltedorProtocol2 = 1; // lower nibble of Ctrl

        /// <summary>
        /// Values of the first payload byte of a Robotics Protocol 2 payload, read by
        /// DecodeRoboticsProtocol2Payload; the writer only emits 0 and 1.
        /// </summary>
        private const byte RoboticsProtocol2RequestType = 0x00;
        private const byte RoboticsProtocol2ResponseType = 0x01;
        private const byte RoboticsProtocol2EventType = 0x02;

        /// <summary>
        /// Last transaction id handed out by WriteTransactionId. It is shared by every Encode call
        /// on this instance, and only Reset clears it.
        /// </summary>
        private byte _transactionId;

        /// <summary>
        /// Supplies node lookup, the root model and the transaction lookup. The data path and
        /// link-manager packets on a nonzero channel dereference it with !, so it must be set
        /// before those packets are decoded.
        /// </summary>
        public SeltedorLinked? Owner { get; set; }

        /// <summary>
        /// Reads bytes as chars one by one and stops at the first zero byte, at the end of the
        /// buffer or after length bytes. A length of 0 or -1 means no fixed length.
        /// </summary>
        public static string ToNullTerminatedString(byte[] buffer, int offset, int length)
        {
            string value = "";

            // Scans for the terminator. Length is set to the absolute index of the zero byte, not
            // a count, but the loop below still stops at that zero. Example: 'A','B',0 at offset 4
            // gives length 6, and the loop returns "AB" when it reaches index 6.
            if (length == 0 || length == -1)
            {
                for (int i = offset; i < buffer.Length; i++)
                {
                    if (buffer[i] == 0)
                    {
                        length = i;
                        break;
                    }
                }
            }

            // With -1 and no terminator, the rest of the buffer is read. With 0 and no terminator,
            // length stays 0 and the result is an empty string.
            if (length == -1)
            {
                length = buffer.Length - offset;
            }

            for (int i = offset; i < offset + length; i++)
            {
                if (i >= buffer.Length)
                {
                    return value;
                }

                byte c = buffer[i];
                if (c == 0)
                {
                    return value;
                }

                value += (char)c;
            }

            return value;
        }

        /// <summary>
        /// Fills each argument in dictionary enumeration order, advancing position by the bytes
        /// each one takes. The wire order must therefore match the order of the dictionary.
        /// Multi-byte numbers are read with BitConverter, so in host byte order.
        /// </summary>
        public static void DecodeParameters(MessageReceiveBuffer buffer, int offset, Dictionary<string, RalretraArgument> parametersDictionary)
        {
            var position = offset;
            var data = buffer.Data;

            // The stop test measures from PayloadOffset against PayloadLength. Arguments past that
            // point keep their previous values, except a variable-length byte array, which is
            // still read so it can come out empty.
            foreach (var parameter in parametersDictionary.Values)
            {
                // Stop. A remote might remove optional fields.
                if (position-buffer.PayloadOffset >= buffer.PayloadLength)
                {
                    // It's fine to have an empty byte array.
                    if (parameter.Type.SimpleType != RalretraSimpleType.ByteArray || parameter.Length != 0)
                    {
                        return;
                    }
                }

                int internalLength = 0;
                switch (parameter.Type.SimpleType)
                {
                    case RalretraSimpleType.UCS2:
                        internalLength = parameter.GetInternalLength();
                        parameter.Value = Ucs2Converter.ByteArrayToUCS2String(data, position, internalLength);
                        break;
                    case RalretraSimpleType.Ascii:
                        {
                            // A Length above zero is a fixed-width field that is read up to its
                            // first zero. A Length of zero means a null-terminated string.
                            string stringValue = ToNullTerminatedString(data, position, parameter.Length);
                            parameter.Value = stringValue;
                            if (parameter.Length > 0)
                            {
                                internalLength = parameter.Length;
                            }
                            else
                            {
                                // The terminator is counted as well, so "AB" takes 3 bytes.
                                internalLength = stringValue.Length + 1;
                            }
                        }
                        break;

                    case RalretraSimpleType.ByteArray:
                        int length = parameter.Length;
                        if (parameter.Length == 0)
                        {
                            // if variableLength the actual length will be the length parameter
                            if (parametersDictionary.TryGetValue("length", out RalretraArgument? lengthParameter))
                            {
                                // Uses the value already decoded into the "length" argument. That
                                // argument must come earlier in the enumeration, or its old value
                                // is used.
                                length = lengthParameter.ValueAsInt32;
                            }
                            else
                            {
                                // Without a length argument, the array takes everything up to the
                                // end of the Data array, less one trailing checksum byte unless
                                // MissingChecksum is set. Example: Data.Length 20 and position 12
                                // give 7 bytes.
                                int includeChecksum = buffer.MissingChecksum ? 0 : 1;
                                length = data.Length - position - includeChecksum;
                            }
                        }
                        // A negative or too-large length throws instead of copying past the
                        // received data.
                        if (length < 0 || length > data.Length - position)
                        {
                            throw new ArgumentOutOfRangeException(parameter.Type.Name, length, "Byte array length exceeds the received data.");
                        }
                        byte[] targetBuffer = new byte[length];
                        Array.Copy(data, position, targetBuffer, 0, targetBuffer.Length);
                        parameter.Value = targetBuffer;
                        internalLength = targetBuffer.Length;
                        break;

                    case RalretraSimpleType.Bool:
                    case RalretraSimpleType.UInt8:
                        parameter.Value = data[position];
                        internalLength = 1;
                        break;

                    case RalretraSimpleType.UInt16:
                    case RalretraSimpleType.RoboticsVersion:
                        internalLength = 2;
                        // RoboticsVersion shares the UInt16 layout, and UnixTime below shares the
                        // UInt32 layout.
                        parameter.Value = BitConverter.ToUInt16(data, position);
                        break;

                    case RalretraSimpleType.UInt32:
                    case RalretraSimpleType.UnixTime:
                        internalLength = 4;
                        parameter.Value = BitConverter.ToUInt32(data, position);
                        break;

                    case RalretraSimpleType.UInt64:
                        internalLength = 8;
                        parameter.Value = BitConverter.ToUInt64(data, position);
                        break;

                    case RalretraSimpleType.Int8:
                        internalLength = 1;
                        parameter.Value = (sbyte)data[position];
                        break;

                    case RalretraSimpleType.Int16:
                        internalLength = 2;
                        parameter.Value = BitConverter.ToInt16(data, position);
                        break;

                    case RalretraSimpleType.Int32:
                        internalLength = 4;
                        parameter.Value = BitConverter.ToInt32(data, position);
                        break;

                    case RalretraSimpleType.Int64:
                        internalLength = 8;
                        parameter.Value = BitConverter.ToInt64(data, position);
                        break;

                    default:
                        // An unsupported type aborts the whole decode with TypeLoadException.
                        // WriteArgument instead writes nothing for a type it has no case for.
                        throw new TypeLoadException(parameter.Type.Name);
                }
                // internalLength is the only thing that moves position, so every case must set it
                // to the width it consumed.
                position += internalLength;
            }
        }

        public void Reset()
        {
            // Restarts transaction numbering, so the next request gets id 1.
            _transactionId = 0;
        }

        public byte ReadByte(ref MessageReceiveBuffer buffer)
        {
            // Reads at Position and advances it by one. DataLength acts as the end index in Data.
            if (buffer.Position + 1 > buffer.DataLength)
            {
                throw new IndexOutOfRangeException();
            }
            return buffer.Data[buffer.Position++];
        }

        public UInt16 ReadUInt16(ref MessageReceiveBuffer buffer)
        {
            if (buffer.Position + 2 >= buffer.DataLength)
            {
                throw new IndexOutOfRangeException();
            }
            // BitConverter uses host byte order. The bounds test here and in ReadUInt32 uses >=,
            // so it also fails when the value ends exactly at DataLength.
            var result = BitConverter.ToUInt16(buffer.Data, buffer.Position);
            buffer.Position += 2;
            return result;
        }

        public UInt32 ReadUInt32(ref MessageReceiveBuffer buffer)
        {
            if (buffer.Position + 4 >= buffer.DataLength)
            {
                throw new IndexOutOfRangeException();
            }
            var result = BitConverter.ToUInt32(buffer.Data, buffer.Position);
            buffer.Position += 4;
            return result;
        }

        public MessageSendBuffer CreateSendBuffer(byte[] buffer)
        {
            // All offsets start at zero. WriteHeaderPrefix, WriteHeader and the payload writers
            // fill them in as they go.
            return new MessageSendBuffer
            {
                Data = buffer,
                Position = 0,
                LengthOffset = 0,
                PayloadOffset = 0,
                PayloadLength = 0,
            };
        }

        public MessageReceiveBuffer CreateReceiveBuffer(byte[] buffer, int offset, int length)
        {
            // Position starts at offset, and every later check compares absolute positions with
            // DataLength. DataLength is therefore an end index, equal to the byte count only when
            // offset is 0.
            return new MessageReceiveBuffer
            {
                Data = buffer,
                Position = offset,
                DataLength = length,
            };
        }

        public void ResetReceiveBuffer(ref MessageReceiveBuffer buffer)
        {
            // Data is set to null as well, so the buffer needs a new array before it is read
            // again.
            buffer.ChannelId = 0;
            buffer.Crc = 0;
            buffer.CrcOffset = 0;
            buffer.Data = null;
            buffer.DataLength = 0;
            buffer.HeaderCrc = 0;
            buffer.HeaderCrcOffset = 0;
            buffer.Length = 0;
            buffer.PacketType = 0;
            buffer.PayloadLength = 0;
            buffer.PayloadOffset = 0;
            buffer.PayloadContentLength = 0;
            buffer.PayloadContentOffset = 0;
            buffer.Position = 0;
            buffer.Ctrl = 0;
            buffer.StxOffset = 0;
        }

        /// <summary>
        /// Returns null when the header or footer checks fail, and also when the payload cannot be
        /// matched to an element. The out values keep their defaults in the first case.
        /// source[offset] must hold the packet type byte, without a leading STX.
        /// </summary>
        public RalretraElement Decode(byte[] source, int offset, int length, out int payloadStart, out int payloadLength, out uint linkId, out RalretraElementIdentifier ralretraElementId, out LinkedSubProtocol subProtocol, out byte staticId, IParser parser, out int transactionId, IEnumerable<RalretraElement> outstandingRequests)
        {
            ralretraElementId = default;
            transactionId = 0;
            payloadStart = 0;
            payloadLength = 0;
            staticId = 0;

            var buffer = CreateReceiveBuffer(source, offset, length);
            subProtocol = LinkedSubProtocol.Unknown;
            // Marks the STX as sitting just before the first byte. Every later offset is derived
            // from StxOffset rather than from offset, so with the packet type at index 0 the
            // header CRC lands at 8 and the payload starts at 9.
            buffer.StxOffset = -1;

            if (!ReadHeader(ref buffer, out linkId))
            {
                return null;
            }
            if (!VerifyHeaderChecksum(ref buffer))
            {
                return null;
            }
            // Must follow ReadHeader, which sets PacketType.
            if (!HandleBroadcastHeader(ref buffer, out staticId))
            {
                return null;
            }
            if (!ReadPayloadAndFooter(ref buffer))
            {
                return null;
            }
            if (!VerifyFooter(ref buffer))
            {
                return null;
            }
            // Reached only when both checksums match. The payload decoders set
            // PayloadContentOffset and PayloadContentLength, which are copied out below.
            var ralretraElement = DecodePayload(ref buffer, out ralretraElementId, out subProtocol, parser, out transactionId, outstandingRequests);

            // Payload element == null if the payload could not be decoded/understood.
            payloadStart = buffer.PayloadContentOffset;
            payloadLength = buffer.PayloadContentLength;

            return ralretraElement;
        }

        public RalretraElement DecodePayload(ref MessageReceiveBuffer buffer, out RalretraElementIdentifier ralretraElementId, out LinkedSubProtocol subProtocol, IParser parser, out int transactionId, IEnumerable<RalretraElement> outstandingRequests)
        {
            transactionId = 0;
            var model = parser.LoadedModel;
            // Ctrl 0 carries link-manager messages. Any other ctrl value is handled as application
            // data here, although WritePayload accepts only 1.
            if (buffer.Ctrl == 0x00)
            {
                // Channel 0 belongs to the link itself, so the node model is consulted only for
                // another channel. A missing node leaves the parser's model in use.
                if (buffer.ChannelId != 0)
                {
                    // I'm not sure it's actually possible for the machine to send
                    // link manager commands over a data channel but it doesn't
                    // hurt to be prepared.
                    var node = Owner!.GetNode(buffer);
                    if (node != null)
                    {
                        model = node.Model;
                    }
                }
                // When the first lookup fails, the second call overwrites ralretraElementId. The
                // reported id then comes from the root-model attempt.
                subProtocol = LinkedSubProtocol.LinkManager;
                // A node's model may lack the link manager's own commands (Discover, Connect): those are read with the link model.
                return DecodeLmPayload(ref buffer, out ralretraElementId, model) ?? DecodeLmPayload(ref buffer, out ralretraElementId, Owner?.Root.Model ?? model);
            }
            subProtocol = LinkedSubProtocol.Data;
            // The node found for the channel decides both the model and the payload layout.
            // Without a node, the parser's model and the G3 layout are used.
            var senderInfo = Owner!.GetNode(buffer);
            model = senderInfo?.Model ?? parser.LoadedModel;
            if (senderInfo?.PayloadType == PayloadTypeSeltedorProtocol2)
            {
                var array = outstandingRequests.ToArray();
                var result = DecodeRoboticsProtocol2Payload(ref buffer, out ralretraElementId, model, out transactionId, array);
                if (result == null)
                {
                    _logger.Warn("Could not parse message as Robotics Protocol 2, attempting to parse payload as outstanding request");
                    // Runs only when the Protocol 2 decoder returns null, which happens for
                    // requests or responses with no model match and for unmatched regular events.
                    result = WorkaroundDecodeUnknownResponse(ref buffer, ref ralretraElementId, out transactionId, array);
                }
                return result;
            }
            else
            {
                // Every payload type other than 1, including a missing node, is decoded as G3.
                return DecodeG3Payload(model, outstandingRequests.ToArray(), ref buffer, out ralretraElementId);
            }
        }

        /// <summary>
        /// The byte at PayloadOffset + 1 selects request (0), response (1) or event (2). Events are
        /// further split by packet type, because broadcasts use their own decoder.
        /// </summary>
        public RalretraElement DecodeRoboticsProtocol2Payload(ref MessageReceiveBuffer buffer, out RalretraElementIdentifier ralretraElementId, RalretraModel ralretraModel, out int transactionId, RalretraElement[]? outstandingRequests = null)
        {
            RalretraElement element = new NoRalretraElement();
            // On receive, PayloadOffset is the header CRC index: with StxOffset -1 it is 8, so
            // this reads index 9, the first payload byte.
            int position = buffer.PayloadOffset + 1; // Skip payloadType

            byte messageType = buffer.Data[position];
            byte packetType = buffer.PacketType;

            transactionId = 0;

            ralretraElementId = new RalretraElementIdentifier
            {
                ProtocolNode = "msgType",
                Value = string.Empty
            };
            
            if (messageType == RoboticsProtocol2ResponseType)
            {
                element = DecodeRoboticsProtocol2Response(ralretraModel, ref buffer, out ralretraElementId, out transactionId, outstandingRequests);
            }
            else if (messageType == RoboticsProtocol2EventType)
            {
                // An event on any other packet type keeps the NoRalretraElement placeholder.
                if (packetType == BroadcastPacketType) // 0xfc - broadcast
                {
                    element = DecodeRoboticsProtocol2BroadcastEvent(ref buffer, out ralretraElementId, ralretraModel);
                }
                else if (packetType == LinkedPacketType) // 0xfd - regular
                {
                    element = DecodeRoboticsProtocol2Event(ref buffer, out ralretraElementId, ralretraModel);
                }
            }
            else if (messageType == RoboticsProtocol2RequestType)
            {
                element = DecodeRoboticsProtocol2Request(ref buffer, ralretraModel, out ralretraElementId, out transactionId);
            }

            // An unknown message type returns a NoRalretraElement, not null, so DecodePayload does
            // not try the fallback for it.
            return element;
        }

        /// <summary>
        /// Looks for 0x02 followed by one of the two packet types. On success, StxOffset marks the
        /// STX and Position is left on the packet type byte, which is where ReadHeader starts.
        /// </summary>
        public bool FindSyncWord(ref MessageReceiveBuffer buffer)
        {
            while (buffer.Position + 2 <= buffer.DataLength)
            {
                byte messageType = buffer.Data[buffer.Position + 1];
                // need to loose the STX requirement for broadcasts since they might only send one
                if (buffer.Data[buffer.Position] == 0x02 && (messageType == LinkedPacketType || messageType == BroadcastPacketType))
                {
                    buffer.StxOffset = buffer.Position;
                    buffer.Position++;
                    return true;
                }
                // With no match, the loop ends once fewer than two bytes remain. Position is then
                // left on the last byte, for example at 9 when DataLength is 10.
                buffer.Position++;
            }
            return false;
        }

        public bool ReadHeader(ref MessageReceiveBuffer buffer, out uint linkId)
        {
            linkId = 0;
            // Needs all 9 header bytes from the packet type onward. A partial header returns false
            // without throwing.
            if (buffer.Position + LinkedPacketTypeHeaderSize > buffer.DataLength)
            {
                return false; // Not enough bytes to read a header ...
            }
            buffer.PacketType = ReadByte(ref buffer);
            if (buffer.PacketType == LinkedPacketType || buffer.PacketType == BroadcastPacketType)
            {
                // The reads must stay in wire order: length, channel, ctrl, then the header CRC,
                // whose offset VerifyHeaderChecksum uses.
                buffer.Length = ReadUInt16(ref buffer);
                buffer.ChannelId = ReadUInt32(ref buffer);
                buffer.Ctrl = ReadByte(ref buffer);
                buffer.HeaderCrcOffset = buffer.Position;
                buffer.HeaderCrc = ReadByte(ref buffer);
                // The link id is simply the channel id from the header.
                linkId = buffer.ChannelId;
                return true;
            }
            return false;
        }

        public bool HandleBroadcastHeader(ref MessageReceiveBuffer buffer, out byte staticId)
        {
            staticId = 0;
            // Only broadcasts carry a sender id. This step never rejects a packet.
            if (buffer.PacketType == BroadcastPacketType)
            {
                staticId = buffer.BroadcastHeader.SenderId;
            }
            return true;
        }

        public bool VerifyHeaderChecksum(ref MessageReceiveBuffer buffer)
        {
            // The two indices are the packet type byte and the ctrl byte, the same pair
            // FinalizeHeader passes when sending.
            var result = buffer.HeaderCrc == Checksum.CalcCrc8(buffer.Data, buffer.StxOffset + 1, buffer.HeaderCrcOffset - 1);
            if (!result)
            {
                _logger.Warn("Verification of header checksum failed");
            }
            return result;
        }

        public bool ReadPayloadAndFooter(ref MessageReceiveBuffer buffer)
        {
            // 1 is CRC16, currently a single byte is sufficient.
            int crcSize = 1;

            // Leading 0x02 and packetType are not included in buffer.Length
            int leadingSize = 3;
            // Length counts everything after the length field. Example: StxOffset -1 and Length 13
            // need DataLength of at least 15.
            if (buffer.StxOffset + leadingSize + buffer.Length > buffer.DataLength)
            {
                return false;
            }
            // PayloadOffset here is the header CRC index, one before the first payload byte.
            // PayloadLength is Length - 7, which counts from that index to the last payload byte:
            // a 5-byte payload gives Length 13 and PayloadLength 6.
            buffer.PayloadOffset = buffer.StxOffset + LinkedPacketTypeHeaderSize;
            buffer.PayloadLength = buffer.Length - (LinkedPacketTypeHeaderSize - leadingSize + crcSize);

            // Skip over payload
            buffer.Position += buffer.PayloadLength - 1;
            // Position moves from 9 to 9 + 6 - 1 = 14 in that example, which is the footer CRC
            // right after payload bytes 9..13.
            buffer.CrcOffset = buffer.Position;
            buffer.Crc = ReadByte(ref buffer); // Footer CRC
            return true;
        }

        public bool VerifyFooter(ref MessageReceiveBuffer buffer)
        {
            // Starts one past PayloadOffset, so it covers the first through the last payload byte.
            // That is the same span FinalizeMessage uses when sending.
            if (buffer.Crc != Checksum.CalcCrc8(buffer.Data, buffer.PayloadOffset + 1, buffer.CrcOffset - 1))
            {
                return false;
            }
            return true;
        }

        public int Encode(RalretraElement element, uint linkId, byte ctrl, byte[] buffer, int offset, INode? node, out int transactionId)
        {
            // Without a node, the payload falls back to the RoboticsProtocol1 (G3) writer.
            var payloadType = PayloadType.RoboticsProtocol1;
            if (node is not null)
            {
                payloadType = (PayloadType)node.PayloadType; 
            }
            
            return Encode(element, linkId, ctrl, buffer, offset, payloadType, out transactionId);
        }

        public int Encode(RalretraElement element, uint linkId, byte ctrl, byte[] buffer, int offset, PayloadType payloadType, out int transactionId)
        {
            var envelope = CreateSendBuffer(buffer);
            // Position starts at offset, so the frame is written in place and the return value is
            // its total size.
            envelope.Position = offset > 0 ? offset : 0;

            // The order matters: WriteHeader stores Ctrl, which WritePayload switches on.
            // FinalizeHeader needs the payload length and offsets, and FinalizeMessage appends
            // after the payload.
            WriteHeaderPrefix(ref envelope);
            WriteHeader(ref envelope, linkId, ctrl);
            WritePayload(ref envelope, element, payloadType);
            FinalizeHeader(ref envelope);
            FinalizeMessage(ref envelope);

            // Read after writing, because WriteTransactionId gives Protocol 2 requests a new id.
            // Other payloads report the element's existing id.
            transactionId = element.TransactionId;

            return envelope.Position - offset;
        }

        public void WriteHeaderPrefix(ref MessageSendBuffer buffer)
        {
            buffer.Data[buffer.Position++] = 0x02; // STX

            // Sending always uses the linked packet type, never broadcast.
            buffer.Data[buffer.Position++] = LinkedPacketType;
            // FinalizeHeader writes the length here and starts its CRC one byte earlier, at the
            // packet type.
            buffer.LengthOffset = buffer.Position;
            buffer.Data[buffer.Position++] = 0; // Length is filled later
            buffer.Data[buffer.Position++] = 0;
        }

        public void WriteHeader(ref MessageSendBuffer buffer, UInt32 linkId, byte ctrl)
        {
            // Host byte order, matching ReadUInt32 on the receiving side.
            BitConverter.GetBytes(linkId).CopyTo(buffer.Data, buffer.Position);
            buffer.Position += 4;

            // CTRL
            buffer.Data[buffer.Position++] = ctrl;
            buffer.Ctrl = ctrl;

            // Header checksum
            buffer.Data[buffer.Position] = 0;
            // A zero placeholder whose offset FinalizeHeader uses to write the real CRC.
            buffer.HeaderCrcOffset = buffer.Position++;
        }

        public void WritePayload(ref MessageSendBuffer buffer, RalretraElement ralretraElement, INode? node)
        {
            var payloadType = PayloadType.RoboticsProtocol1;
            if (node is not null)
            {
                payloadType = (PayloadType)node.PayloadType; 
            }
            
            WritePayload(ref buffer, ralretraElement, payloadType);
        }

        public void WritePayload(ref MessageSendBuffer buffer, RalretraElement ralretraElement, PayloadType payloadType)
        {
            // Only 0 (link manager) and 1 (application) can be written. Other ctrl values throw
            // after the header has already been placed in the buffer.
            switch (buffer.Ctrl)
            {
                case 0x00: // Link manager
                    switch (ralretraElement.EncodeAsType)
                    {
                        case RalretraElementType.Request:
                            WriteLinkManagerPayloadAsRequest(ref buffer, ralretraElement);
                            return;
                        case RalretraElementType.Response:
                            WriteLinkManagerPayloadAsResponse(ref buffer, ralretraElement);
                            return;
                        default:
                            throw new NotSupportedException($"Cannot encode a LinkManager command as a {ralretraElement.EncodeAsType}");
                    }
                case 0x01: // Application payload
                    // Every payload type other than RoboticsProtocol2 goes through the G3 writer.
                    if (payloadType == PayloadType.RoboticsProtocol2)
                    {
                        WriteRoboticsProtocol2Payload(ref buffer, ralretraElement);
                    }
                    else // assume RoboticsProtocol1
                    {
                        WriteG3Payload(ref buffer, ralretraElement);
                    }
                    return;
                default:
                    throw new NotSupportedException($"Unable to write message payload, no protocol with id {buffer.Ctrl} is supported.");
            }
        }

        /// <summary>
        /// The length counts channel 4 + ctrl 1 + header CRC 1 + payload + footer CRC 1 + ETX 1. A
        /// 5-byte payload gives 13, and the whole frame is 4 + 13 = 17 bytes.
        /// </summary>
        public void FinalizeHeader(ref MessageSendBuffer buffer)
        {
            // Number of bytes after the length in the header columns
            byte[] lenBytes = BitConverter.GetBytes((UInt16)(9 - 2 - 1 + buffer.PayloadLength + 1 + 1));
            lenBytes.CopyTo(buffer.Data, buffer.LengthOffset);

            // PayloadOffset - 2 is the ctrl byte index, because every payload writer sets
            // PayloadOffset right after the header CRC.
            byte headerChecksum = Checksum.CalcCrc8(buffer.Data, buffer.LengthOffset - 1, buffer.PayloadOffset - 2);
            buffer.Data[buffer.HeaderCrcOffset] = headerChecksum;
        }

        public void FinalizeMessage(ref MessageSendBuffer buffer)
        {
            int crcOffset = buffer.Position;
            // The CRC runs from the first to the last payload byte, then the frame is closed with
            // ETX.
            buffer.Data[buffer.Position++] = Checksum.CalcCrc8(buffer.Data, buffer.PayloadOffset, crcOffset - 1);
            buffer.Data[buffer.Position++] = 0x03; // ETX
        }

        /// <summary>
        /// Writes one argument at offset and returns its width, which callers add to their
        /// position. There is no default case, so an unhandled type writes nothing and returns 0.
        /// </summary>
        public int WriteArgument(byte[] destination, int offset, RalretraArgument argument)
        {
            int bytesWritten = 0;

            switch (argument.Type.SimpleType)
            {
                // All string types are written with one separate method, even though
                // they produce different sequences of bytes.
                case RalretraSimpleType.Ascii:
                    {
                        string asciiString = argument.ValueAsString;
                        int encodedLength = argument.Length;

                        // The field is zero-filled first, so shorter strings are padded, and UTF-8
                        // bytes past Length are dropped. Example: "ABCDEF" with Length 4 writes
                        // "ABCD" and no terminator.
                        if (encodedLength > 0)
                        {
                            // variable length string
                            new byte[encodedLength].CopyTo(destination, offset);
                            Encoding.UTF8.GetBytes(asciiString).Take(encodedLength).ToArray().CopyTo(destination, offset);
                            bytesWritten = encodedLength;
                        }
                        else
                        {
                            // null-terminated string that will shorten the size of the message.
                            byte[] nextName = Encoding.UTF8.GetBytes(asciiString);
                            // The written width includes the terminator, so "AB" takes 3 bytes,
                            // which matches what DecodeParameters consumes.
                            nextName.CopyTo(destination, offset);
                            destination[offset + nextName.Length] = 0x00;
                            bytesWritten = nextName.Length + 1;
                        }
                        break;
                    }
                case RalretraSimpleType.UCS2:
                    {
                        // UCS2 string that must not be shortened.
                        byte[] buffer = Ucs2Converter.StringToUCS2(argument.ValueAsString);
                        buffer.CopyTo(destination, offset);
                        // The returned width is the argument's internal length, not the converted
                        // array's length, so the field keeps its declared size.
                        bytesWritten = argument.GetInternalLength();
                        break;
                    }
                case RalretraSimpleType.ByteArray:
                    // Code for Byte-Array should best used with jagged length byte-arrays
                    // to ensure that the assigned array-length will be adjusted if needed.
                    argument.ValueAsByteArray.CopyTo(destination, offset);
                    // The whole array is written, whatever Length the argument declares.
                    bytesWritten = argument.ValueAsByteArray.Length;
                    break;
                case RalretraSimpleType.Bool:
                case RalretraSimpleType.UInt8:
                    destination[offset] = argument.ValueAsUInt8;
                    bytesWritten = 1;
                    break;
                case RalretraSimpleType.UInt16:
                case RalretraSimpleType.RoboticsVersion:
                    // BitConverter writes in host byte order, as DecodeParameters reads it.
                    byte[] dataBytes = BitConverter.GetBytes(argument.ValueAsUInt16);
                    dataBytes.CopyTo(destination, offset);
                    bytesWritten = dataBytes.Length;
                    break;
                case RalretraSimpleType.UInt32:
                case RalretraSimpleType.UnixTime:
                    byte[] dataBytes2 = BitConverter.GetBytes(argument.ValueAsUInt32);
                    dataBytes2.CopyTo(destination, offset);
                    bytesWritten = dataBytes2.Length;
                    break;
                case RalretraSimpleType.UInt64:
                    byte[] dataBytes3 = BitConverter.GetBytes(argument.ValueAsUInt64);
                    dataBytes3.CopyTo(destination, offset);
                    bytesWritten = dataBytes3.Length;
                    break;
                case RalretraSimpleType.Int16:
                    byte[] dataBytes5 = BitConverter.GetBytes(argument.ValueAsInt16);
                    dataBytes5.CopyTo(destination, offset);
                    bytesWritten = dataBytes5.Length;
                    break;
                case RalretraSimpleType.Int32:
                    byte[] dataBytes6 = BitConverter.GetBytes(argument.ValueAsInt32);
                    dataBytes6.CopyTo(destination, offset);
                    bytesWritten = dataBytes6.Length;
                    break;
                case RalretraSimpleType.Int64:
                    byte[] dataBytes7 = BitConverter.GetBytes(argument.ValueAsInt64);
                    dataBytes7.CopyTo(destination, offset);
                    bytesWritten = dataBytes7.Length;
                    break;
                case RalretraSimpleType.Int8:
                    destination[offset] = (byte)argument.ValueAsInt8;
                    bytesWritten = 1;
                    break;
            }
            return bytesWritten;
        }

        /// <summary>
        /// Layout after the payload byte: message type, transaction id, module id (2, little
        /// endian), command id (2), status, content length (2), then content. The content therefore
        /// starts at PayloadOffset + 10.
        /// </summary>
        public RalretraElement DecodeRoboticsProtocol2Response(RalretraModel ralretraModel, ref MessageReceiveBuffer buffer, out RalretraElementIdentifier ralretraElementId, out int transactionId, RalretraElement[]? outstandingRequests = null)
        {
            int position = buffer.PayloadOffset + 1; // Skip payloadType
            _ = buffer.Data[position++]; // messageType
            transactionId = buffer.Data[position++];
            // Assembled low byte first: bytes 0x23, 0x01 give 0x0123.
            ushort moduleId = buffer.Data[position++];
            moduleId += (ushort)(buffer.Data[position++] * 256);

            ushort commandId = buffer.Data[position++];
            commandId += (ushort)(buffer.Data[position++] * 256);

            byte statusCode = buffer.Data[position++];

            ushort length = buffer.Data[position++];
            length += (ushort)(buffer.Data[position++] * 256);

            // The content length comes from the packet's own field, not from PayloadLength.
            buffer.PayloadContentOffset = position;
            buffer.PayloadContentLength = length;
            
            ralretraElementId = new RalretraElementIdentifier
            {
                ProtocolNode = "msgType",
                Value = moduleId.ToString()
            };

            RalretraElement? ralretraElement = null;

            // A match by transaction id takes priority over model lookup, and the returned element
            // is marked as a transaction.
            if (Owner!.ElementFromTransactionIdFunc is not null)
            {
                var elementFromTransaction = Owner.ElementFromTransactionIdFunc(transactionId);
                if (elementFromTransaction is not null)
                {
                    ralretraElement = elementFromTransaction;
                    ralretraElement.IsTransaction = true;
                }
            }

            if (ralretraElement is null)
            {
                if (outstandingRequests is not null)
                {
                    // When the module and command pair is unambiguous, the single model match is
                    // used without checking the requests.
                    var filteredModules = ralretraModel.GetMultipleElementsByProtocol("msgType", moduleId, "subCmd", commandId).ToArray();
                    if (filteredModules.Length == 1)
                    {
                        ralretraElement = filteredModules.Single();
                    }
                    else
                    {
                        // Outstanding requests are tried in order, and the first model candidate
                        // with the same FamilyAndCommand wins.
                        foreach (var request in outstandingRequests)
                        {
                            foreach (var filteredModule in filteredModules)
                            {
                                if (request.FamilyAndCommand == filteredModule.FamilyAndCommand)
                                {
                                    ralretraElement = filteredModule;
                                    break;
                                }
                            }
                            if (ralretraElement != null)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // With no outstanding list, the model lookup alone decides.
                    ralretraElement = ralretraModel.GetElementCloneByProtocol("msgType", moduleId, "subCmd", commandId);
                }
            }
            if (ralretraElement == null)
            {
                return null;
            }

            ralretraElement.TransactionId = transactionId;

            // Special case. The response didn't return as response and
            // contained no content. This happens with the "self service"
            // commands such as
            // SelfCheckCreateFeaturePackBackup.
            if (length == 0)
            {
                ralretraElement.ResponseResult = ResponseResult.Empty;
            }

            // An undefined status byte still becomes an Error, and its text is the number, as
            // Enum.ToString gives for undefined values.
            var result = (ResultCodesRoboticsProtocol2)statusCode;
            if (result == ResultCodesRoboticsProtocol2.Ok)
            {
                ralretraElement.ResponseResult = ResponseResult.Ok;
                ralretraElement.Error = string.Empty;
                // Out parameters start right after the length field.
                DecodeOutParameters(buffer, position, ralretraElement);
            }
            else
            {
                ralretraElement.ResponseResult = ResponseResult.Error;
                ralretraElement.Error = result.ToString();
            }

            ralretraElement.EncodeAsType = RalretraElementType.Response;
            return ralretraElement;
        }

        /// <summary>
        /// G3 layout after the payload byte: a 1- or 2-byte message type, a size byte, a result
        /// byte, then content. A response's message type is the request's type plus one.
        /// </summary>
        public RalretraElement DecodeG3Payload(RalretraModel ralretraModel, RalretraElement[] outstandingRequests, ref MessageReceiveBuffer buffer, out RalretraElementIdentifier ralretraElementId)
        {
            int position = buffer.PayloadOffset + 1;

            // A set top bit in the first byte means a two-byte type.
            int messageTypeSize = GetG3MessageTypeSize(ref buffer, position);
            int messageType = GetG3MessageType(ref buffer, position, messageTypeSize);
            // Message type 0x7F is reported as an exception rather than a null result.
            if (messageType == 0x7F)
            {
                throw new ResponseException("NAK");
            }

            ralretraElementId = new RalretraElementIdentifier
            {
                ProtocolNode = "msgType",
                Value = messageType.ToString()
            };

            buffer.PayloadContentOffset = position + messageTypeSize + 2; // Message type, payload length in words and custom GPS result code
            // Example: PayloadOffset 8, a one-byte type and PayloadLength 6 give a content offset
            // of 12 and a content length of 6 - 12 + 8 = 2.
            buffer.PayloadContentLength = buffer.PayloadLength - buffer.PayloadContentOffset + buffer.PayloadOffset;

            uint linkId = buffer.ChannelId;
            // Only requests on the same channel whose msgType is one below the received type are
            // candidates.
            var possibleRequestsPerLink = outstandingRequests.Where(req => req.LinkId == linkId && req.Protocol.TryGetIntValue("msgType", out int reqMsgType) && reqMsgType == messageType - 1).ToList();

            RalretraElement? requestOrNull;
            // Two or more candidates cannot be told apart, so the packet is dropped.
            if (possibleRequestsPerLink.Count > 1)
            {
                _logger.Warn(() => $"More than one matching outstanding request: {String.Join(",", possibleRequestsPerLink.Select(req => req.FamilyAndCommand))}");
                requestOrNull = null;
            }
            else if (possibleRequestsPerLink.Count == 1)
            {
                requestOrNull = possibleRequestsPerLink.Single();
            }
            else
            {
                // With no outstanding candidate, the element is taken from the model by the
                // request's type.
                requestOrNull = ralretraModel.GetElementCloneByProtocol("msgType", messageType - 1);
            }

            if (requestOrNull == null)
            {
                return null;
            }

            // Results are written to a copy, so the outstanding request or model element stays
            // unchanged.
            RalretraElement request = requestOrNull.CloneElement();

            position += messageTypeSize;

            // Special case. The response didn't return as response and
            // contained no content. This happens with the "self service"
            // commands such as
            // SelfCheckCreateFeaturePackBackup.
            if (buffer.Data[position++] == 0)
            {
                // A zero size byte means an empty response, and no result byte is read.
                request.ResponseResult = ResponseResult.Empty;
            }
            else
            {
                // Any nonzero result code becomes an Error named by ResultCodes, and no out
                // parameters are decoded.
                var r = buffer.Data[position++];
                if (r != 0)
                {
                    request.ResponseResult = ResponseResult.Error;
                    request.Error = ((ResultCodes)r).ToString();
                }
                else
                {
                    request.ResponseResult = (ResponseResult)r;
                    request.Error = string.Empty;
                    // position now sits after the result byte, where the out parameters begin.
                    DecodeOutParameters(buffer, position, request);
                }
            }
            request.EncodeAsType = RalretraElementType.Response;
            return request;
        }

        /// <summary>
        /// Returns the first element whose protocol value for the key equals expectedValue by
        /// string.CompareTo, or null if none does.
        /// </summary>
        public RalretraElement? FindElement(IEnumerable<RalretraElement> elements, string protocolKey, string expectedValue )
        {
            foreach (var e in elements)
            {
                if (e.Protocol.ContainsKey(protocolKey))
                {
                    var val = e.Protocol[protocolKey];
                    if (val!=null && val.CompareTo(expectedValue) == 0)
                        return e;
                }
            }
            return null;
        }

        /// <summary>
        /// The first payload byte is tried as a responseId and then as a requestId. The match also
        /// decides whether in or out parameters are decoded.
        /// </summary>
        public RalretraElement? DecodeLmPayload(ref MessageReceiveBuffer buffer, out RalretraElementIdentifier ralretraElementId, RalretraModel ralretraModel)
        {
            ralretraElementId = default;
            int position = buffer.PayloadOffset + 1;

            // Check for minimal Payload length
            if (buffer.PayloadLength < 1)
            {
                return null;
            }

            buffer.PayloadContentOffset = position;
            // This works out to PayloadLength - 2.
            buffer.PayloadContentLength = buffer.PayloadLength - 1 - buffer.PayloadContentOffset + buffer.PayloadOffset;

            byte responseCode = buffer.Data[position];
            ralretraElementId = new RalretraElementIdentifier
            {
                ProtocolNode = "responseId",
                Value = responseCode.ToString()
            };

            // Response ids take priority, so an id used as both a response and a request id
            // decodes as a response.
            var ralretraElement = ralretraModel.GetElementCloneByProtocol("responseId", responseCode);
            if (ralretraElement != null)
            {
                ralretraElement.EncodeAsType = RalretraElementType.Response;
            }
            else
            {
                ralretraElement = ralretraModel.GetElementCloneByProtocol("requestId", responseCode);
                if (ralretraElement != null)
                {
                    ralretraElement.EncodeAsType = RalretraElementType.Request;
                }
                else
                {
                    return null;
                }
            }

            // Request parameters start after the id byte. Response out parameters start at the id
            // byte itself, so a leading out parameter reads that byte, mirroring the response
            // writer, which skips "responseId" and writes the id byte instead.
            if (ralretraElement.EncodeAsType == RalretraElementType.Request)
            {
                position++;
                DecodeInParameters(buffer, position, ralretraElement);
            }
            else
            {
                DecodeOutParameters(buffer, position, ralretraElement);
            }

            return ralretraElement;
        }

        public void DecodeOutParameters(MessageReceiveBuffer buffer, int offset, RalretraElement element)
        {
            DecodeParameters(buffer, offset, element.OutParameters);
        }

        public void DecodeInParameters(MessageReceiveBuffer buffer, int offset, RalretraElement element)
        {
            DecodeParameters(buffer, offset, element.InParameters);
        }

        /// <summary>
        /// Example: 0x81 0x05 gives (0x01 * 256) + 0x05 = 261, and a single byte 0x45 gives 69.
        /// </summary>
        private int GetG3MessageType(ref MessageReceiveBuffer buffer, int position, int typeSize)
        {
            int messageType;
            if (typeSize == 2)
            {
                messageType = ((buffer.Data[position] & 0x7F) * 256) + buffer.Data[position + 1];
            }
            else
            {
                messageType = buffer.Data[position];
            }
            return messageType;
        }

        private int GetG3MessageTypeSize(ref MessageReceiveBuffer buffer, int position)
        {
            return ((buffer.Data[position] & 0x80) != 0x80) ? 1 : 2;
        }

        /// <summary>
        /// Same header as a response but without the status byte, so the content starts at
        /// PayloadOffset + 8.
        /// </summary>
        private RalretraElement DecodeRoboticsProtocol2Request(ref MessageReceiveBuffer buffer, RalretraModel ralretraModel, out RalretraElementIdentifier ralretraElementId, out int transactionId)
        {
            int position = buffer.PayloadOffset + 1;

            _ = buffer.Data[position++]; // messageType

            transactionId = buffer.Data[position++];

            // BitConverter reads in host byte order here, while the response and event decoders
            // assemble values low byte first.
            ushort moduleId = BitConverter.ToUInt16(buffer.Data, position);
            position += 2;

            ushort commandId = BitConverter.ToUInt16(buffer.Data, position);
            position += 2;

            ushort length = BitConverter.ToUInt16(buffer.Data, position);
            position += 2;

            buffer.PayloadContentOffset = position;
            buffer.PayloadContentLength = length;
            
            ralretraElementId = new RalretraElementIdentifier
            {
                ProtocolNode = "msgType",
                Value = moduleId.ToString()
            };

            var ralretraElement = ralretraModel.GetElementCloneByProtocol("msgType", moduleId, "subCmd", commandId);
            if (ralretraElement == null)
            {
                return null;
            }

            DecodeInParameters(buffer, buffer.PayloadContentOffset, ralretraElement);
            ralretraElement.EncodeAsType = RalretraElementType.Request;
            return ralretraElement;
        }

        /// <summary>
        /// Events have no transaction id, so the content starts at PayloadOffset + 8.
        /// </summary>
        private RalretraElement? DecodeRoboticsProtocol2Event(ref MessageReceiveBuffer buffer, out RalretraElementIdentifier ralretraElementId, RalretraModel ralretraModel)
        {
            int position = buffer.PayloadOffset + 1; // Skip payloadType
            _ = buffer.Data[position++]; // eventType

            ushort moduleId = buffer.Data[position++];
            moduleId += (ushort)(buffer.Data[position++] * 256);

            ushort eventId = buffer.Data[position++];
            eventId += (ushort)(buffer.Data[position++] * 256);

            ushort length = buffer.Data[position++];
            length += (ushort)(buffer.Data[position++] * 256);

            buffer.PayloadContentOffset = position;
            buffer.PayloadContentLength = length;

            ralretraElementId = new RalretraElementIdentifier
            {
                ProtocolNode = "msgType",
                Value = moduleId.ToString()
            };

            // Model entries are matched by decimal string equality, so a model value such as
            // "0x10" never matches.
            var ralretraElement = ralretraModel.Events.FirstOrDefault(e =>
                e.Protocol["eventId"] == eventId.ToString() &&
                e.Protocol["family"] == moduleId.ToString()
            );

            if (ralretraElement != null)
            {
                // The model's event is cloned so decoded values do not land in the shared model
                // element.
                ralretraElement = ralretraElement.CloneElement();
                DecodeOutParameters(buffer, position, ralretraElement);
                ralretraElement.EncodeAsType = RalretraElementType.Event;
            }

            // Null here makes DecodePayload try the fallback decoder, which handles only
            // responses.
            return ralretraElement;
        }

        private RalretraElement? DecodeRoboticsProtocol2BroadcastEvent(ref MessageReceiveBuffer buffer, out RalretraElementIdentifier ralretraElementId, RalretraModel ralretraModel)
        {
            int position = buffer.PayloadOffset + 1; // Skip payloadType
            _ = buffer.Data[position++]; // eventType

            ushort moduleId = buffer.Data[position++];
            moduleId += (ushort)(buffer.Data[position++] * 256);

            ushort eventId = buffer.Data[position++];
            eventId += (ushort)(buffer.Data[position++] * 256);

            ushort length = buffer.Data[position++];
            length += (ushort)(buffer.Data[position++] * 256);

            buffer.PayloadContentOffset = position;
            buffer.PayloadContentLength = length;

            ralretraElementId = new RalretraElementIdentifier
            {
                ProtocolNode = "msgType",
                Value = moduleId.ToString()
            };

            // Same layout and matching as regular events.
            var ralretraElement = ralretraModel.Events.FirstOrDefault(
                e => e.Protocol["eventId"] == eventId.ToString() &&
                e.Protocol["family"] == moduleId.ToString()
            );

            if (ralretraElement is not null)
            {
                ralretraElement = ralretraElement.CloneElement();
                DecodeOutParameters(buffer, position, ralretraElement);
                ralretraElement.EncodeAsType = RalretraElementType.Event;
            }
            else
            {
                // Broadcasts that no event matches return a placeholder rather than null, so
                // DecodePayload does not fall back.
                ralretraElement = new NoRalretraElement();
                _logger.Trace($"Broadcast, could not find event element with eventId: {eventId} for broadcast event: {buffer}");
            }

            return ralretraElement;
        }

        /// <summary>
        /// Returns the width WriteMessageType uses: 1 up to 0xFE, 2 above it, and 0 when msgType is
        /// missing or blank.
        /// </summary>
        private int GetMessageTypeSize(Dictionary<string, string> protocol)
        {
            if (protocol.TryGetValue("msgType", out string reqMsgTypeString))
            {
                if (!String.IsNullOrWhiteSpace(reqMsgTypeString))
                {
                    return Convert.ToInt32(reqMsgTypeString, reqMsgTypeString.StartsWith("0x") ? 16 : 10) <= 0xFE ? 1 : 2;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Handles a response that no model entry matched by assuming it answers the single
        /// outstanding request. It uses the usual response layout and accepts the packet only when
        /// the module id is the request's msgType plus one.
        /// </summary>
        private RalretraElement? WorkaroundDecodeUnknownResponse(ref MessageReceiveBuffer buffer, ref RalretraElementIdentifier ralretraElementId, out int transactionId, IReadOnlyCollection<RalretraElement> outstandingRequests)
        {
            transactionId = 0;
            // With zero or several outstanding requests, the answer cannot be attributed to one of
            // them.
            if (outstandingRequests.Count != 1)
            {
                _logger.Warn($"Number of outstanding requests was not 1, cannot decode unknown message");
                return null;
            }
            var outstandingRequest = outstandingRequests.Single();
            int position = buffer.PayloadOffset + 1;
            if (buffer.Data[position] == 0x01) // response
            {
                position = buffer.PayloadOffset + 1;
                position++; // messageType
                transactionId = buffer.Data[position++];
                ushort moduleId = buffer.Data[position++];
                moduleId += (ushort)(buffer.Data[position++] * 256);

                position += 2; // commandId

                byte statusCode = buffer.Data[position++];

                ushort length = buffer.Data[position++];
                length += (ushort)(buffer.Data[position++] * 256);

                buffer.PayloadContentOffset = position;
                buffer.PayloadContentLength = length;

                ralretraElementId = new RalretraElementIdentifier
                {
                    ProtocolNode = "msgType",
                    Value = moduleId.ToString()
                };

                if (!outstandingRequest.Protocol.TryGetIntValue("msgType", out int requestMsgType))
                {
                    _logger.Warn("Outstanding request did not have a \"msgType\"");
                    return null;
                }
                // Example: a request msgType of 16 accepts only module id 17.
                if (requestMsgType + 1 != moduleId)
                {
                    _logger.Warn($"Expected {"moduleId"} to be {requestMsgType} + 1, but it was {moduleId}");
                    return null;
                }
                var ralretraElement = outstandingRequest.CloneElement();

                var result = (ResultCodesRoboticsProtocol2)statusCode;
                if (result == ResultCodesRoboticsProtocol2.Ok)
                {
                    ralretraElement.ResponseResult = ResponseResult.Ok;
                    ralretraElement.Error = string.Empty;
                    // Out parameters start right after the content length field.
                    DecodeOutParameters(buffer, position, ralretraElement);
                }
                else
                {
                    ralretraElement.ResponseResult = ResponseResult.Error;
                    ralretraElement.Error = result.ToString();
                }

                ralretraElement.EncodeAsType = RalretraElementType.Response;
                return ralretraElement;
            }
            else
            {
                _logger.Warn("Incoming message was not a response");
                return null;
            }
        }

        /// <summary>
        /// Types up to 0xFE take one byte. Larger types get bit 15 set and are written high byte
        /// first: 261 becomes 0x8105, written as 0x81, 0x05. 255 becomes 0x80, 0xFF, which
        /// GetG3MessageType reads back as 255.
        /// </summary>
        private void WriteMessageType(ref MessageSendBuffer buffer, Dictionary<string, string> protocol)
        {
            int messageType = 0;
            if (protocol.TryGetValue("msgType", out string? messageTypeString))
            {
                if (!String.IsNullOrWhiteSpace(messageTypeString))
                {
                    // A "0x" prefix selects base 16 and anything else is read as decimal, so
                    // "0x10" and "16" both give 16.
                    messageType = Convert.ToInt32(messageTypeString, messageTypeString.StartsWith("0x") ? 16 : 10);
                }
            }

            if (messageType > 0xFE)
            {
                messageType |= 0x8000;
                var typeBytes = ((byte)(messageType >> 8), (byte)(messageType & 0xFF));
                buffer.Data[buffer.Position++] = typeBytes.Item1;
                buffer.Data[buffer.Position++] = typeBytes.Item2;

            }
            else
            {
                buffer.Data[buffer.Position++] = (byte)messageType;
            }
        }

        /// <summary>
        /// Written low byte first. A missing subCmd writes 0.
        /// </summary>
        private void WriteCommandId(ref MessageSendBuffer buffer, Dictionary<string, string> protocol)
        {
            int commandId = 0;
            if (protocol.TryGetValue("subCmd", out string? commandString))
            {
                if (!String.IsNullOrWhiteSpace(commandString))
                {
                    commandId = Convert.ToInt32(commandString, commandString.StartsWith("0x") ? 16 : 10);
                }
            }

            var commandIdBytes = ((byte)((commandId >> 8) & 0xFF), (byte)(commandId & 0xFF));
            buffer.Data[buffer.Position++] = commandIdBytes.Item2;
            buffer.Data[buffer.Position++] = commandIdBytes.Item1;
        }

        private void WriteResponseResult(ref MessageSendBuffer buffer, ResponseResult responseResult)
        {
            buffer.Data[buffer.Position++] = (byte)responseResult;
        }

        /// <summary>
        /// G3 sub-command is a single byte and is omitted entirely when subCmd is missing. Values
        /// above 255 keep only the low byte.
        /// </summary>
        private void WriteSubCommand(ref MessageSendBuffer buffer, Dictionary<string, string> protocol)
        {
            if (protocol.TryGetValue("subCmd", out string? subCmdString))
            {
                if (!String.IsNullOrWhiteSpace(subCmdString))
                {
                    byte subCmd = (byte)Convert.ToInt32(subCmdString, subCmdString.StartsWith("0x") ? 16 : 10);
                    buffer.Data[buffer.Position++] = subCmd;
                }
            }
        }

        /// <summary>
        /// The module id is taken from msgType and written low byte first, which
        /// DecodeRoboticsProtocol2Response reads back.
        /// </summary>
        private void WriteModuleId(ref MessageSendBuffer buffer, Dictionary<string, string> protocol)
        {
            int messageType = 0;
            if (protocol.TryGetValue("msgType", out string? messageTypeString))
            {
                if (!String.IsNullOrWhiteSpace(messageTypeString))
                {
                    messageType = Convert.ToInt32(messageTypeString, messageTypeString.StartsWith("0x") ? 16 : 10);
                }
            }

            var moduleIdBytes = ((byte)((messageType >> 8) & 0xFF), (byte)(messageType & 0xFF));
            buffer.Data[buffer.Position++] = moduleIdBytes.Item2;
            buffer.Data[buffer.Position++] = moduleIdBytes.Item1;
        }

        /// <summary>
        /// Each request gets the next id from the shared counter, and the id is also stored on the
        /// element. Responses echo the id already on the element.
        /// </summary>
        private void WriteTransactionId(ref MessageSendBuffer buffer, RalretraElement ralretraElement)
        {
            if (ralretraElement.EncodeAsType == RalretraElementType.Request)
            {
                _transactionId++;
                // After 255 the byte wraps to 0, which is skipped, so ids cycle through 1..255.
                if (_transactionId == 0)
                {
                    // Id 0 is reserved.
                    _transactionId = 1;
                }
                buffer.Data[buffer.Position++] = _transactionId;
                ralretraElement.TransactionId = _transactionId;
            }
            else
            {
                buffer.Data[buffer.Position++] = (byte)ralretraElement.TransactionId;
            }
        }

        /// <summary>
        /// Example: a request with one UInt32 argument writes type 1 + transaction 1 + module 2 +
        /// command 2 + length 2 + 4 = 12 bytes, and its length field is 4.
        /// </summary>
        private void WriteRoboticsProtocol2Payload(ref MessageSendBuffer buffer, RalretraElement ralretraElement)
        {
            buffer.PayloadOffset = buffer.Position;

            WritePacketType(ref buffer, ralretraElement);
            WriteTransactionId(ref buffer, ralretraElement);
            WriteModuleId(ref buffer, ralretraElement.Protocol);
            WriteCommandId(ref buffer, ralretraElement.Protocol);

            if (ralretraElement.EncodeAsType == RalretraElementType.Response)
            {
                WriteResponseResult(ref buffer, ralretraElement.ResponseResult);
            }

            int lengthPosition = buffer.Position;
            StepOverLength(ref buffer);

            // An error response carries only the header fields, and its length field is 0.
            bool payload = true;
            int payloadStart = buffer.Position;
            if (ralretraElement.EncodeAsType == RalretraElementType.Response)
            {
                if (ralretraElement.ResponseResult != ResponseResult.Ok)
                {
                    payload = false;
                }
            }

            if (payload)
            {
                // Requests send their in parameters and responses their out parameters.
                var parameters = ralretraElement.EncodeAsType == RalretraElementType.Request ? ralretraElement.InParameters : ralretraElement.OutParameters;
                foreach (var nextParameter in parameters)
                {
                    buffer.Position += WriteArgument(buffer.Data, buffer.Position, nextParameter.Value);
                }
            }

            int length = buffer.Position - payloadStart;

            // PayloadLength spans everything written since PayloadOffset, which FinalizeHeader and
            // FinalizeMessage both depend on.
            buffer.PayloadLength = buffer.Position - buffer.PayloadOffset;

            WriteLength(ref buffer, length, lengthPosition);

            byte[] payloadBytes = new byte[length];
            Buffer.BlockCopy(buffer.Data, payloadStart, payloadBytes, 0, length);

            // Only the argument bytes are kept, without the Protocol 2 header, even when they are
            // a response's out parameters.
            ralretraElement.InParametersAsByteArray = payloadBytes;
        }

        private void StepOverLength(ref MessageSendBuffer buffer)
        {
            buffer.Position += 2;
        }

        private void WritePacketType(ref MessageSendBuffer buffer, RalretraElement ralretraElement)
        {
            // This writes the message type byte. Anything that is not a response, events included,
            // is written as 0, the request type.
            buffer.Data[buffer.Position++] = ralretraElement.EncodeAsType == RalretraElementType.Response ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Fills the two bytes skipped by StepOverLength, low byte first.
        /// </summary>
        private void WriteLength(ref MessageSendBuffer buffer, int length, int lengthPos)
        {
            var lengthBytes = ((byte)((length >> 8) & 0xFF), (byte)(length & 0xFF));
            buffer.Data[lengthPos] = lengthBytes.Item2;
            buffer.Data[lengthPos + 1] = lengthBytes.Item1;
        }

        /// <summary>
        /// Writes message type, a size byte filled in afterwards, an optional sub-command and the
        /// in parameters.
        /// </summary>
        private void WriteG3Payload(ref MessageSendBuffer buffer, RalretraElement payload)
        {
            byte[] destination = buffer.Data;
            buffer.PayloadOffset = buffer.Position;

            WriteMessageType(ref buffer, payload.Protocol);
            int payloadSizePosition = buffer.Position++;

            WriteSubCommand(ref buffer, payload.Protocol);

            int payloadStart = buffer.Position;
            int payloadLength = 0;

            foreach (var nextParameter in payload.InParameters)
            {
                buffer.Position += WriteArgument(destination, buffer.Position, nextParameter.Value);
            }
            payloadLength = buffer.Position - payloadStart;

            buffer.PayloadLength = buffer.Position - buffer.PayloadOffset;
            // The size byte counts the bytes after it. Example: a one-byte type at p, size at p +
            // 1, a sub-command and a 4-byte argument end at p + 7, giving 7 - 2 = 5. Values above
            // 255 keep only the low byte.
            buffer.Data[payloadSizePosition] = (byte)(buffer.Position - (buffer.PayloadOffset + 1 + GetMessageTypeSize(payload.Protocol)));

            byte[] payloadBytes = new byte[payloadLength];
            Buffer.BlockCopy(buffer.Data, payloadStart, payloadBytes, 0, payloadLength);

            payload.InParametersAsByteArray = payloadBytes;
        }

        /// <summary>
        /// Serialize as Type::LinkManagerRequest
        /// </summary>
        private void WriteLinkManagerPayloadAsRequest(ref MessageSendBuffer buffer, RalretraElement payload)
        {
            // A link-manager request is one id byte followed by the in parameters.
            if (!payload.Protocol.ContainsKey("requestId"))
            {
                throw new ArgumentNullException($"The Ralretra-Command {payload.Family}.{payload.Command} does not contain the required 'requestId' protocol entry.");
            }

            byte requestId;
            try
            {
                // byte.Parse reads decimal only, so "0x05" or 256 fails and is rethrown as
                // ArgumentNullException.
                requestId = byte.Parse(payload.Protocol["requestId"]);
            }
            catch (Exception)
            {
                throw new ArgumentNullException($"The Ralretra-Command {payload.Family}.{payload.Command}'s 'requestId' protocol value is not a valid byte.");
            }

            byte[] destination = buffer.Data;
            buffer.PayloadOffset = buffer.Position;
            destination[buffer.Position++] = requestId;

            foreach (var nextParameter in payload.InParameters)
            {
                buffer.Position += WriteArgument(destination, buffer.Position, nextParameter.Value);
            }

            buffer.PayloadLength = buffer.Position - buffer.PayloadOffset;            
        }

        /// <summary>
        /// Serialize as Type::LinkManagerResponse
        /// </summary>
        private void WriteLinkManagerPayloadAsResponse(ref MessageSendBuffer buffer, RalretraElement payload)
        {
            // A link-manager response is one id byte followed by the out parameters.
            if (!payload.Protocol.ContainsKey("responseId"))
            {
                throw new ArgumentNullException($"The Ralretra-Command {payload.Family}.{payload.Command} does not contain the required 'responseId' protocol entry.");
            }
            
            byte responseId;
            try
            {
                responseId = byte.Parse(payload.Protocol["responseId"]);
            }
            catch (Exception)
            {
                throw new ArgumentNullException($"The Ralretra-Command {payload.Family}.{payload.Command}'s 'responseId' protocol value is not a valid byte.");
            }

            byte[] destination = buffer.Data;
            buffer.PayloadOffset = buffer.Position;
            destination[buffer.Position++] = responseId;
            
            foreach (var nextParameter in payload.OutParameters)
            {
                // This pairs with DecodeLmPayload, which reads out parameters starting at the id
                // byte.
                if (nextParameter.Key == "responseId")
                {
                    // This is set as a custom hardcoded entry above based on Protocol["responseId"] value.
                    continue;
                }
                buffer.Position += WriteArgument(destination, buffer.Position, nextParameter.Value);
            }

            buffer.PayloadLength = buffer.Position - buffer.PayloadOffset;
        }
    }
}
