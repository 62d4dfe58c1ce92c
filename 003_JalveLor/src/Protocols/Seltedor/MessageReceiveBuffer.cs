/*
 * Holds the parse state of one received packet: the raw data with the offsets and lengths of its
 * parts, plus decoded header fields. ToString prints a short header summary. For broadcast packets
 * it reads the four-byte ChannelId as a message family, sender id and broadcast channel instead of
 * one channel number.
 */
using System;
using System.Linq;
using System.Text;

namespace JalveLor.Protocols.Seltedor
{
    public struct MessageReceiveBuffer
    {
        public byte[] Data { get; set; }
        public int DataLength { get; set; }
        public int Position { get; set; }
        public int StxOffset { get; set; }
        public int PayloadOffset { get; set; }
        public int PayloadLength { get; set; }
        public int HeaderCrcOffset { get; set; }
        public byte PacketType { get; set; }
        public UInt16 Length { get; set; }
        public UInt32 ChannelId { get; set; }
        public byte Ctrl { get; set; }
        public byte HeaderCrc { get; set; }
        public byte Crc { get; set; }
        public int CrcOffset { get; set; }
        public int PayloadContentOffset { get; set; }
        public int PayloadContentLength { get; set; }
        /// <summary>
        /// Recomputed from ChannelId on every read; it is not stored.
        /// </summary>
        public BroadcastHeader BroadcastHeader => GetBroadcastHeader();
        internal bool MissingChecksum { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append($"typ:{PacketType:X2}, ");
            sb.Append($"len:{Length}, ");

            if (PacketType == LinkManagerEncoder.BroadcastPacketType)
            {
                var bc = BroadcastHeader;
                sb.Append($"msg:{bc.MessageFamily}, ");
                sb.Append($"sid:{bc.SenderId}, ");
                sb.Append($"bcc:{bc.BroadcastChannel}, ");
            }
            else
            {
                sb.Append($"cid:{ChannelId}, ");
            }

            sb.Append($"ctrl:{Ctrl}, ");
            sb.Append($"crc:{HeaderCrc}");
            return sb.ToString();
        }

        private BroadcastHeader GetBroadcastHeader()
        {
            var bc = new BroadcastHeader();
            // BitConverter uses machine byte order, so on a little-endian host ChannelId
            // 0x0A0B0C0D gives family 0x0C0D, sender 0x0B and channel 0x0A.
            var b = BitConverter.GetBytes(ChannelId);
            bc.MessageFamily = BitConverter.ToUInt16(b, 0);
            bc.SenderId = b[2];
            bc.BroadcastChannel = b[3];
            return bc;
        }
    }
}
