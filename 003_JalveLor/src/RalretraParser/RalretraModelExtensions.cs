/*
 * Reads integer values from protocol dictionaries, accepting either a 0x-prefixed hexadecimal
 * string or a plain decimal one.
 */
using System.Collections.Generic;
using System.Globalization;

namespace JalveLor.RalretraParser
{
    internal static class RalretraModelExtensions
    {
        internal static bool TryGetIntValue(this Dictionary<string, string> dict, string name, out int value)
        {
            if (dict.TryGetValue(name, out var stringValue))
            {
                return stringValue.TryParseHexOrInt(out value);
            }

            value = default;
            return false;
        }

        internal static bool TryParseHexOrInt(this string? str, out int value)
        {
            if (str == null)
            {
                value = default;
                return false;
            }

            // The prefix test ignores case, so "0X1A" works too; everything after the
            // two-character prefix is parsed as hex, giving 26 for "0x1A".
            if (str.ToLower().StartsWith("0x"))
            {
                return int.TryParse(str[2..], NumberStyles.HexNumber, null, out value);
            }

            return int.TryParse(str, out value);
        }
    }
}
