/*
 * Holds a device type and variant as bytes, built from two bytes, two ints or an (int, int) tuple,
 * and deconstructible back into both parts.
 */
using System;

namespace JalveLor.Robotics
{
    public class DeviceTypeAndVariant
    {
        /// <summary>
        /// Type and variant must be within 0-255
        /// </summary>
        public DeviceTypeAndVariant(int type, int variant) : this(Convert.ToByte(type), Convert.ToByte(variant)) { }

        public DeviceTypeAndVariant(byte type, byte variant)
        {
            Type = type;
            Variant = variant;
        }

        public byte Type { get; }
        public byte Variant { get; }

        /// <summary>
        /// Lets (3, 1) be passed directly; values outside 0-255 make Convert.ToByte throw
        /// OverflowException.
        /// </summary>
        public static implicit operator DeviceTypeAndVariant((int, int) tuple)
        {
            return new DeviceTypeAndVariant(tuple.Item1, tuple.Item2);
        }

        public void Deconstruct(out byte type, out byte variant)
        {
            type = Type; variant = Variant;
        }
    }
}
