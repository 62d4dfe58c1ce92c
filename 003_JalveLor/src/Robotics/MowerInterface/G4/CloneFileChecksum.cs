/*
 * Holds a clone file's type with its raw checksum bytes and renders the checksum as uppercase hex,
 * two characters per byte.
 */
using System.Text;
using JalveLor.Robotics.Cloud.MowerClones;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class CloneFileChecksum
    {
        public MowerCloneFileType FileType { get; set; }
        public byte[] Checksum { get; set; }

        public string GetChecksumAsString()
        {
            // A null checksum gives null, an empty array gives an empty string, and bytes 0x0A,
            // 0xFF give 0AFF.
            if (Checksum == null)
            {
                return null;
            }
            var hex = new StringBuilder(Checksum.Length * 2);
            foreach (byte b in Checksum)
                hex.AppendFormat("{0:X2}", b);
            return hex.ToString();
        }
    }
}
