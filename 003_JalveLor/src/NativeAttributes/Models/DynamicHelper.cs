/*
 * Turns nested attribute dictionaries into string-keyed dictionaries of text for display. Outer
 * keys go through ToHexString, while the middle keys of list dictionaries stay decimal. Byte
 * values become spaced hex, or, with verbose set, an object holding both the hex and the ASCII
 * text.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Text;

namespace JalveLor.NativeAttributes.Models
{
    internal class DynamicHelper
    {
        public static dynamic GetListAsDynamic(IDictionary<uint, Dictionary<uint, Dictionary<uint, byte[]>>> d, bool verbose = false)
        {
            return d.ToDictionary(
                    outerPair => $"{string.Format("{0}", ToHexString(outerPair.Key))}",
                    outerPair => GetInnerDictionaryAsDynamic(outerPair.Value, verbose));
        }

        public static dynamic GetInnerDictionaryAsDynamic(Dictionary<uint, Dictionary<uint, byte[]>> d, bool verbose = false)
        {
            return d.ToDictionary(pair => $"{pair.Key}", pair => GetSimpleAsDynamic(pair.Value, verbose));
        }

        /// <summary>
        /// The flag is ignored, so values here always take the plain hex form.
        /// </summary>
        public static dynamic GetFlatListAsDynamic(IDictionary<uint, IDictionary<uint, byte[]>> list, bool _ = false)
        {
            return list.ToDictionary(pair => $"{string.Format("{0}", ToHexString(pair.Key))}", pair => GetSimpleAsDynamic(pair.Value, default));
        }

        public static dynamic GetSimpleAsDynamic(IDictionary<uint, byte[]> simple, bool verbose = false)
        {
            return simple.ToDictionary(pair => $"{string.Format("{0}", ToHexString(pair.Key))}", pair => BytesToString(pair.Value, verbose));
        }

        public static dynamic BytesToString(byte[] bytes, bool verbose = false)
        {
            // For the bytes 0x0A and 0xFF this gives "0A FF"; in the ASCII form, bytes above 0x7F
            // decode as '?'.
            var hexStr = BitConverter.ToString(bytes).Replace('-', ' ');
            if (!verbose) return hexStr;


            return new
            {
                Hex = hexStr,
                Ascii = Encoding.ASCII.GetString(bytes),
            };
        }

        public static dynamic ToHexString(uint s)
        {
            // Uppercase hex with no padding; a result longer than five characters gets a space
            // after the fourth, so 0x123456 becomes "1234 56" while 0x12345 stays "12345".
            string hexStr = s.ToString("X");
            if (hexStr.Length <= 5)
            {
                return hexStr;
            }
            return hexStr.Insert(4, " ");
        }
    }
}
