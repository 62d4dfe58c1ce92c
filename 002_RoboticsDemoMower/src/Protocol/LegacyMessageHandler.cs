/*
 * Answers raw byte frames with replies. Two fixed request frames are matched byte for byte and get
 * fixed replies. A frame whose second and third bytes hold the link-manager family and the version
 * command gets a reply built around the mower model's version string. Any other frame ends in an
 * exception.
 */
using System.Text;
using Robotics.DemoMower.Exceptions;
using JalveLor.Protocols.Seltedor;

namespace Robotics.DemoMower.Protocol
{
    public class LegacyMessageHandler 
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private IMowerModelSupplier _demoMower;
        private const byte LinkManagerFamily = 96;
        private const byte GetVersionStringCommandId = 1;

        public LegacyMessageHandler(IMowerModelSupplier demoMower)
        {
            _demoMower = demoMower;

            _defaultProbeCommand = new byte[]
            {
                2,
                18,
                1,
                128,
                77,
                3
            };

            _probeNakResponse = new byte[]
            {
                2,
                127
            };

            _packetTypeSupportedRequest = new byte[]
            {
                0x02, 
                0x60, // LinkManagerFamily
                0x02, // PacketTypeSupported
                0x06, // LegacyPacketType
                0xFD, // LegacyPacketSubType
                0xFC, // PacketTypeFamilySupported
                0x03 
            };

            _packetTypeSupportedResponse = new byte[]
            {
                0x02,
                0x61,
                0x02,
                0x00,
                0x01,
                0x0E,
                0x03
            };
        }

        /// <summary>
        /// The checks run in order, exact matches first. The fixed replies are returned as the
        /// handler's own arrays, not copies. A frame shorter than three bytes that matches neither
        /// fixed frame throws IndexOutOfRangeException at the family check.
        /// </summary>
        public byte[] HandleMessage(byte[] message)
        {
            Logger.Trace($"Handling: {JalveLor.Extensions.ToHexString(message, 0, "{0:X2} ")}");
            if (message.SequenceEqual(_defaultProbeCommand))
            {
                return _probeNakResponse;
            }
            if (message.SequenceEqual(_packetTypeSupportedRequest))
            {
                return _packetTypeSupportedResponse;
            }
            if (message[1] == LinkManagerFamily && message[2] == GetVersionStringCommandId) {
                var bytes = new List<byte>
                {
                    0x02, 0x61
                };
                var versionString = _demoMower.MowerModel.GetDefaultRalretraVersion();
                // The length counts the trailing zero byte, and the ushort cast wraps for strings
                // longer than 65534 characters. For a version string "1.0" the length is 4.
                // BitConverter writes it in the machine's byte order, so on little-endian hardware
                // the reply reads 02 61 04 00 31 2E 30 00, then the CRC, then 03.
                var length = (ushort)(versionString.Length + 1);
                bytes.AddRange(BitConverter.GetBytes(length));
                bytes.AddRange(Encoding.ASCII.GetBytes(versionString));
                bytes.Add(0x00);
                // The CRC covers everything after the two leading bytes: the length field, the
                // text and the zero byte.
                var crc = Checksum.CalcCrc8(bytes.ToArray(), 2, bytes.Count - 2);
                bytes.Add(crc);
                bytes.Add(0x03);
                return bytes.ToArray();
            }
            throw ThrowHelper.FatalException($"Could not create response for: {JalveLor.Extensions.ToHexString(message, 0, "{0:X2} ")}");
        }

        private readonly byte[] _defaultProbeCommand;

        private readonly byte[] _probeNakResponse;
        private readonly byte[] _packetTypeSupportedRequest;
        private readonly byte[] _packetTypeSupportedResponse;
    }
}
