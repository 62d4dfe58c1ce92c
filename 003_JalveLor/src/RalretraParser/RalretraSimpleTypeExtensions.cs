using System;
using System.Text.Json.Nodes;

namespace JalveLor.RalretraParser
{
    internal static class RalretraSimpleTypeExtensions
    {
        /// <summary>
        /// Will attempt to return an underlying type according to the RALRETRA enumeration mapping.
        /// Mind that this method is only expecting "Integer types" and will throw otherwise.
        /// </summary>
        internal static object CastToUnderlyingIntegerType(this JsonNode token, RalretraSimpleType simpleType)
        {
            // The node must hold a JSON string. A JSON number makes GetValue throw instead of
            // being converted.
            var stringValue = token.GetValue<string>();
            return CastToUnderlyingIntegerType(stringValue, simpleType);
        }

        /// <summary>
        /// Will attempt to return an underlying type according to the RALRETRA enumeration mapping.
        /// Mind that this method is only expecting "Integer types" and will throw otherwise.
        /// </summary>
        internal static object CastToUnderlyingIntegerType(this string stringValue, RalretraSimpleType simpleType)
        {
            // Parsing uses the current culture and accepts no hexadecimal, unlike
            // TryParseHexOrInt. Out-of-range or malformed text throws.
            switch (simpleType)
            {
                case RalretraSimpleType.UInt8:
                    return byte.Parse(stringValue);
                case RalretraSimpleType.UInt16:
                    return ushort.Parse(stringValue);
                case RalretraSimpleType.UInt32:
                    return uint.Parse(stringValue);
                case RalretraSimpleType.UInt64:
                    return ulong.Parse(stringValue);
                case RalretraSimpleType.Int8:
                    return sbyte.Parse(stringValue);
                case RalretraSimpleType.Int16:
                    return short.Parse(stringValue);
                case RalretraSimpleType.Int32:
                // Bit values are returned as int, yet IsInteger reports Bit as not being an
                // integer type.
                case RalretraSimpleType.Bit:
                    return int.Parse(stringValue);
                case RalretraSimpleType.Int64:
                    return long.Parse(stringValue);
                default:
                    throw new ArgumentOutOfRangeException(nameof(simpleType), simpleType, null);
            }
        }

        internal static bool IsInteger(this RalretraSimpleType type)
        {
            return type switch
            {
                RalretraSimpleType.UInt8 => true,
                RalretraSimpleType.UInt16 => true,
                RalretraSimpleType.UInt32 => true,
                RalretraSimpleType.UInt64 => true,
                RalretraSimpleType.Int8 => true,
                RalretraSimpleType.Int16 => true,
                RalretraSimpleType.Int32 => true,
                RalretraSimpleType.Int64 => true,
                _ => false
            };
        }
    }
}
