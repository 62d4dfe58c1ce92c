/*
 * Packs a list of mowers into one byte array and back: a 4-byte count, then each mower's fixed
 * 5-byte record from CloudMowerModel. Serialize and Deserialize mirror each other, so they must
 * change together. For two mowers the array is 4 + 2 × 5 = 14 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace JalveLor.Robotics.Cloud.ProxyInCloud
{
    /// <summary>
    /// Structure of the Connected Mower List : basically list of CloudMowerModel
    /// </summary>
    public class ConnectedMowersModel : IByteArraySerialize
    {
        public byte[] Serialize()
        {
            List<byte> data = new List<byte>();

            // CloudMowerModel count
            data.AddRange(BitConverter.GetBytes(this.Mowers.Count));

            // CloudMowerModels
            foreach (var mower in this.Mowers)
            {
                data.AddRange(mower.Serialize());
            }

            return data.ToArray();
        }

        public void Deserialize(byte[] data, int startIndex = 0)
        {
            // Replaces the list first, so after a failed read it holds no old entries, only those
            // read before the failure.
            this.Mowers = new List<CloudMowerModel>();

            int index = startIndex;
            // CloudMowerModel count
            var elementCount = BitConverter.ToInt32(data, index);
            index += sizeof(Int32);

            // The bytes after the count must be exactly count × 5. Extra or missing bytes are
            // rejected. For example, with startIndex 0 and a count of 3, the array must be 19
            // bytes long.
            if ((data.Length - index) != (elementCount * CloudMowerModel.SerializedSize))
            {
                throw new SerializationException($"{nameof(data)} is of incorrect size to fit {elementCount} serialized objects of type {nameof(CloudMowerModel)}");
            }

            // CloudMowerModels
            for (int i = 0; i < elementCount; i++)
            {
                var mower = new CloudMowerModel();
                mower.Deserialize(data, index);
                this.Mowers.Add(mower);

                index += CloudMowerModel.SerializedSize;
            }
        }

        public List<CloudMowerModel> Mowers { get; set; } = new List<CloudMowerModel>();
    }
}
