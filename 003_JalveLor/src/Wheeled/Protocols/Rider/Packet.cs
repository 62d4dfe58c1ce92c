/*
 * Unpacks one received packet into header fields, payload and its two trailing bytes.
 * HandlingRecievedPacket reads destination, source, command and data version from bytes 0-3 and
 * the payload size from bytes 4-5. It copies the payload from offset 6 and stores the last two
 * bytes as CB0 and CB1.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

namespace JalveLor.Wheeled.Protocols.Rider
{
    public class Packet
    {
        #region Packet struct definitions & properties

        // Private declarations
        private const byte destinationIndex = 0x00;
        private const byte sourceIndex = 0x01;
        private const byte commandIndex = 0x02;
        private const byte dataVersionIndex = 0x03;
        private const byte dataSizeIndex = 0x04;
        private const ushort dataIndex = 0x06;
        private const ushort headerSize = 0x06;

        // Public constants
        public const byte startOfFrame = 0x7F;
        public const byte endOfFrame = 0x7E;
        public const byte dataLinkEscape = 0x7D;
        public const byte byteModifier = 0x20;
        public const byte unknownCommand = 0x00;

        public byte Destination { get; private set; }
        public byte Source { get; private set; }
        public byte Command { get; private set; }
        public byte DataVersion { get; private set; }
        public UInt16 DataSize { get; private set; }
        public byte[]? Data { get; private set; }
        public byte CB0 { get; private set; }
        public byte CB1 { get; private set; }
        #endregion

        public static bool isValidPacket = false;

        public void HandlingRecievedPacket(byte[] packet)
        {
            // At least 8 bytes are needed: the 6-byte header plus the two trailing bytes.
            if (packet == null || packet.Length < headerSize + 2)
            {
                throw new ArgumentException("Received packet is shorter than header and check bytes", nameof(packet));
            }

            Destination = packet[destinationIndex];
            Source = packet[sourceIndex];
            Command = packet[commandIndex];
            DataVersion = packet[dataVersionIndex];
            // Size is little-endian: bytes 0x10, 0x01 give 0x0110 = 272.
            DataSize = (ushort)(packet[dataSizeIndex] + (packet[dataSizeIndex + 1] << 8));
            // With size 0, Data is not touched and keeps its earlier value, null on a fresh
            // instance.
            if (0 < DataSize)
            {
                Data = new byte[DataSize];

                // Copies only the bytes actually between header and trailer: a 10-byte packet
                // declaring size 5 copies 2 bytes and leaves the other 3 as zero.
                int copyLength = Math.Min((int)DataSize, packet.Length - headerSize - 2);
                for (ushort i = 0; i < copyLength; i++)
                {
                    Data[i] = packet[dataIndex + i];
                }
            }
            CB0 = packet[packet.Length - 2];
            CB1 = packet[packet.Length - 1];
        }
    }
}
