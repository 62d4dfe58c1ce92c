using System;
using System.Text;

namespace JalveLor.Robotics.Cloud.ProxyInCloud
{
    /// <summary>
    /// Mower model as used by the cloud : SerialNumber + availability (availability is ok for mower in contact with cloud and not in owner account)
    /// </summary>
    public class CloudMowerModel : IByteArraySerialize
    {
        /// <summary>
        /// 4 bytes of serial number plus 1 byte of availability.
        /// </summary>
        public const int SerializedSize = 4 + 1;

        /// <summary>
        /// Byte order follows the host's BitConverter, usually little-endian; both ends must agree.
        /// </summary>
        public uint SerialNumber { get; set; }

        public bool IsAvailable { get; set; }

        public byte[] Serialize()
        {
            byte[] data = new byte[SerializedSize];
            
            // Serialize int SerialNumber
            Array.Copy(BitConverter.GetBytes(SerialNumber), data, 4);
            // Serialize bool IsAvailable : bool goes (for granted retro-compatibility) at end of data
            data[4] = (byte)(IsAvailable ? 1 : 0);
            
            return data;
        }

        /// <summary>
        /// Reads exactly SerializedSize bytes from startIndex; it throws if fewer remain.
        /// </summary>
        public void Deserialize(byte[] data, int startIndex = 0)
        {
            int index = startIndex;
            // Deserialize int SerialNumber
            SerialNumber = BitConverter.ToUInt32(data, index);
            index += 4;
            // Deserialize bool IsAvailable
            IsAvailable = data[index] == 1;
        }
    }
}
