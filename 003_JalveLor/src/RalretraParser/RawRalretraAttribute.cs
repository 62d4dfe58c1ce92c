using System;
using System.Linq;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// An attribute whose value is kept as the raw bytes read from the device (protocol rawOnly).
    /// </summary>
    public class RawRalretraAttribute : RalretraAttribute
    {
        public byte[] RawData { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// The raw data is copied too.
        /// </summary>
        public override RalretraAttribute CloneElement()
        {
            var clone = CopyTo(new RawRalretraAttribute());
            clone.RawData = RawData?.ToArray();
            return clone;
        }
    }
}
