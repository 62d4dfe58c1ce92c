/*
 * Reads settings from a protocol element's Protocol dictionary and converts Ralretra arguments to
 * and from raw bytes. WriteParameters appends the input parameters of an element to an output
 * list. ReadParameter fills one argument from a reply buffer at an offset and returns how many
 * bytes it used, so a caller can step the offset through a reply argument by argument. The
 * GetByteSize overloads give the size of one argument, or of a set of output arguments with or
 * without those tagged "optional". In both directions a "bigEndian" tag on an argument makes the
 * code reverse bytes that BitConverter produces or reads in host order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JalveLor.RalretraParser;

namespace JalveLor.Handheld.Petrol
{
    public static class PetrolUtils
    {
        /// <summary>
        /// A missing key gives false. A present value counts as true only if it reads "true" in any
        /// letter case, so "1" or "yes" give false.
        /// </summary>
        public static bool GetProtocolBool(RalretraElement element, string key) =>
            element.Protocol.ContainsKey(key) && element.Protocol[key].ToLower() == "true";

        /// <summary>
        /// Parses a protocol entry as an integer. A value starting with lowercase "0x" is read as
        /// hex and anything else as decimal, so both "0x1F" and "31" give 31. A missing key throws
        /// NullReferenceException unless throwExceptionWhenNotFound is false, in which case -1 is
        /// returned. A malformed value lets Convert throw FormatException.
        /// </summary>
        public static int GetProtcolInt(RalretraElement element, string key, bool throwExceptionWhenNotFound = true)
        {
            var protocol = element.Protocol;

            if (protocol.ContainsKey(key))
            {
                var valueStr = protocol[key];
                int value;

                if (valueStr.StartsWith("0x"))
                {
                    // Convert.ToInt32 with base 16 accepts the 0x prefix, so the string needs no
                    // trimming first.
                    value = Convert.ToInt32(valueStr, 16);
                }
                else
                {
                    value = Convert.ToInt32(valueStr, 10);
                }

                return value;
            }
            if (throwExceptionWhenNotFound)
            {
                throw new NullReferenceException(key + " was not defined in protocol.");
            }
            return -1;
        }

        /// <summary>
        /// Appends each input parameter in the dictionary's enumeration order with no separators or
        /// length prefixes, so the receiver must know the layout. Simple types the switch does not
        /// list add no bytes.
        /// </summary>
        public static void WriteParameters(RalretraElement element, List<byte> dest)
        {
            foreach (var parameter in element.InParameters)
            {
                var p = parameter.Value;
                // Reset for each parameter, so the tag on one argument does not carry over to the
                // next.
                var bigEndian = false;

                // The tag must match exactly and case-sensitively; a null Tags list means host
                // byte order.
                if (p.Tags != null && !string.IsNullOrWhiteSpace(p.Tags.FirstOrDefault(x => x == "bigEndian")))
                {
                    bigEndian = true;
                }

                switch (p.Type.SimpleType)
                {
                    case RalretraSimpleType.Ascii:
                        var valueString = p.ValueAsString;
                        var strLength = p.Length;

                        // A positive Length makes a fixed-width field: with Length 5, "abc" is
                        // written as 61 62 63 00 00.
                        if (strLength > 0)
                        {
                            // The gap is counted in UTF-8 bytes; a value longer than the set
                            // length is cut to that length.
                            var valueBytes = Encoding.UTF8.GetBytes(valueString);
                            var diff = strLength - valueBytes.Length;
                            dest.AddRange(valueBytes.Take(strLength));
                            dest.AddRange(new byte[Math.Max(diff, 0)]);
                        }
                        else
                        {
                            // Without a positive length the string is written whole and ended with
                            // one zero byte, so "abc" becomes 61 62 63 00.
                            dest.AddRange(Encoding.UTF8.GetBytes(valueString));
                            dest.Add(0);
                        }

                        break;
                    case RalretraSimpleType.ByteArray:
                        // Raw bytes go out unchanged; the bigEndian tag has no effect on this
                        // type.
                        dest.AddRange(p.ValueAsByteArray);
                        break;
                    // Bool is sent as its one-byte UInt8 value.
                    case RalretraSimpleType.Bool:
                    case RalretraSimpleType.UInt8:
                        dest.Add(p.ValueAsUInt8);
                        break;
                    case RalretraSimpleType.UInt16:
                    case RalretraSimpleType.RoboticsVersion:
                        // BitConverter yields host byte order, and reversing the array gives the
                        // big-endian form. For example, 0x0102 is written 01 02 instead of 02 01
                        // on a little-endian host.
                        if (bigEndian)
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsUInt16).Reverse());
                        else
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsUInt16));

                        break;
                    case RalretraSimpleType.UInt32:
                    // UnixTime shares the 4-byte unsigned layout and the same endian handling.
                    case RalretraSimpleType.UnixTime:
                        if (bigEndian)
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsUInt32).Reverse());
                        else
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsUInt32));

                        break;
                    case RalretraSimpleType.UInt64:
                        if (bigEndian)
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsUInt64).Reverse());
                        else
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsUInt64));
                        break;
                    case RalretraSimpleType.Int16:
                        if (bigEndian)
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsInt16).Reverse());
                        else
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsInt16));
                        break;
                    case RalretraSimpleType.Int32:
                        if (bigEndian)
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsInt32).Reverse());
                        else
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsInt32));
                        break;
                    case RalretraSimpleType.Int64:
                        if (bigEndian)
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsInt64).Reverse());
                        else
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsInt64));
                        break;
                    case RalretraSimpleType.Int8:
                        // The cast keeps the two's-complement bits, so -1 is sent as 0xFF.
                        dest.Add((byte)p.ValueAsInt8);
                        break;
                    case RalretraSimpleType.Float:
                        if (bigEndian)
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsSingle).Reverse());
                        else
                            dest.AddRange(BitConverter.GetBytes(p.ValueAsSingle));
                        break;
                }
            }
        }

        /// <summary>
        /// Sums the sizes of all output parameters, skipping those tagged "optional" unless
        /// includeOptional is set. For a UInt16 and an optional UInt32 the result is 2, or 6 with
        /// includeOptional. Ascii and ByteArray add their Length. Any type the single-argument
        /// overload rejects makes the whole sum throw.
        /// </summary>
        public static int GetByteSize(Dictionary<string, RalretraArgument> outParameters, bool includeOptional = false)
        {
            return outParameters.Sum(x =>
            {
                if (!x.Value.Tags.Contains("optional"))
                {
                    return GetByteSize(x.Value);
                }
                if (includeOptional)
                {
                    return GetByteSize(x.Value);
                }
                return 0;
            });
        }

        /// <summary>
        /// Stops at the first value whose simple type matches; an empty dictionary gives false.
        /// </summary>
        public static bool DictContainsRalretraSimpleType(Dictionary<string, RalretraArgument> outParameters,
            RalretraSimpleType ralretraSimpleType)
        {
            foreach (var item in outParameters.Values)
            {
                if (item.Type.SimpleType == ralretraSimpleType)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true as soon as one argument carries the exact tag "optional"; empty input gives
        /// false.
        /// </summary>
        public static bool HasOptionalArguments(Dictionary<string, RalretraArgument> args)
        {
            foreach (var item in args)
            {
                if (item.Value.Tags.Contains("optional"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes one argument from source starting at offset, stores it in dest.Value and returns
        /// the bytes consumed, which the caller adds to offset for the next argument. ByteArray and
        /// Ascii return their own computed length, and the other types return GetByteSize(dest). A
        /// buffer too short for the field makes the copy, index or BitConverter call throw.
        /// </summary>
        public static int ReadParameter(byte[] source, RalretraArgument dest, int offset)
        {
            var bigEndian = false;

            if (dest.Tags != null && !string.IsNullOrWhiteSpace(dest.Tags.FirstOrDefault(x => x == "bigEndian")))
            {
                bigEndian = true;
            }

            switch (dest.Type.SimpleType)
            {
                case RalretraSimpleType.ByteArray:
                    {
                        var length = dest.Length;
                        // The "bigEndian" tag here reverses the whole reply, so the field is taken
                        // from its mirrored position and comes out in reverse byte order.
                        if (bigEndian)
                            source = source.Reverse().ToArray();

                        // A Length of 0 takes everything from offset to the end of the buffer, so
                        // offset 4 in a 10-byte reply gives 6 bytes.
                        if (dest.Length == 0)
                        {
                            length = source.Length - offset;
                        }

                        var bytes = new byte[length];
                        // With a reversed 10-byte reply, offset 2 and length 3 copy reversed
                        // indexes 5 to 7, which are original bytes 4, 3 and 2.
                        Array.Copy(source, bigEndian ? source.Length - offset - length : offset, bytes, 0, length);
                        dest.Value = bytes;
                        return length;
                    }
                case RalretraSimpleType.Ascii:
                    {
                        var length = dest.Length;
                        // Only a fixed-length field is reversed, in a copy, so the offset still
                        // counts from the start of the reply.
                        if (bigEndian && length > 0)
                        {
                            source = (byte[])source.Clone();
                            Array.Reverse(source, offset, length);
                        }

                        // A length of 0 reads up to the first zero byte or the end of the buffer;
                        // the returned length also counts that zero byte. With 'h','i',0 at offset
                        // 0 the result is "hi" and the length is 3.
                        if (length == 0)
                        {
                            length = offset;
                            while (length < source.Length && source[length] != 0)
                            {
                                ++length;
                            }
                            length = length - offset;
                        }
                        else if (length == -1)
                        {
                            // A Length of -1 takes the rest of the buffer without looking for a
                            // zero byte.
                            length = source.Length - offset;
                        }
                        dest.Value = Encoding.UTF8.GetString(source, offset, length);
                        // The extra 1 is added only for a zero-terminated field whose terminator
                        // lies inside the buffer. If the text runs to the end, as with 'h','i' and
                        // nothing after, the result is 2.
                        return dest.Length == 0 && offset + length < source.Length ? length + 1 : length;
                    }
                case RalretraSimpleType.Bool:
                case RalretraSimpleType.Bit:
                    {
                        if (bigEndian)
                        {
                            source = source.Reverse().ToArray();
                            offset = source.Length - 1 - offset;
                        }
                        // BitConverter.ToBoolean is true for any nonzero byte.
                        dest.Value = BitConverter.ToBoolean(source, offset);
                        break;
                    }
                case RalretraSimpleType.Int8:
                    {
                        if (bigEndian)
                        {
                            source = source.Reverse().ToArray();
                            offset = source.Length - 1 - offset;
                        }

                        // The cast reads the byte as signed, so 0xFF becomes -1.
                        dest.Value = (sbyte)source[offset];
                        break;
                    }
                case RalretraSimpleType.UInt8:
                    {
                        if (bigEndian)
                        {
                            source = source.Reverse().ToArray();
                            offset = source.Length - 1 - offset;
                        }

                        dest.Value = source[offset];
                        break;
                    }
                case RalretraSimpleType.Int16:
                    {
                        // For big-endian fields, only the two bytes at offset are taken and
                        // reversed before the host-order conversion. Bytes 01 02 give 258 with the
                        // tag and 513 without it on a little-endian host.
                        if (bigEndian)
                            dest.Value = BitConverter.ToInt16(source.Skip(offset).Take(2).Reverse().ToArray(), 0);
                        else
                            dest.Value = BitConverter.ToInt16(source, offset);

                        break;
                    }
                case RalretraSimpleType.UInt16:
                    {
                        if (bigEndian)
                            dest.Value = BitConverter.ToUInt16(source.Skip(offset).Take(2).Reverse().ToArray(), 0);
                        else
                            dest.Value = BitConverter.ToUInt16(source, offset);

                        break;
                    }
                case RalretraSimpleType.Int32:
                    {
                        // Same as the 16-bit case but with four bytes: 00 00 01 00 gives 256 when
                        // tagged big-endian.
                        if (bigEndian)
                            dest.Value = BitConverter.ToInt32(source.Skip(offset).Take(4).Reverse().ToArray(), 0);
                        else
                            dest.Value = BitConverter.ToInt32(source, offset);

                        break;
                    }
                case RalretraSimpleType.UInt32:
                    {
                        if (bigEndian)
                            dest.Value = BitConverter.ToUInt32(source.Skip(offset).Take(4).Reverse().ToArray(), 0);
                        else
                            dest.Value = BitConverter.ToUInt32(source, offset);

                        break;
                    }
                case RalretraSimpleType.Float:
                    {
                        if (bigEndian)
                            dest.Value = BitConverter.ToSingle(source.Skip(offset).Take(4).Reverse().ToArray(), 0);
                        else
                            dest.Value = BitConverter.ToSingle(source, offset);

                        break;
                    }
                // BitArray and any type not listed, such as UInt64 and Int64, cannot be read and
                // throw.
                case RalretraSimpleType.BitArray:
                default:
                    throw new NotSupportedException("Data type " + dest.Type.Name + " is not supported.");
            }
            // Reached only by the fixed-size types, whose consumed length equals their size.
            return GetByteSize(dest);
        }

        /// <summary>
        /// Gives the wire size of one argument. Ascii and ByteArray return their configured Length,
        /// so a variable field with Length 0 counts as 0 and one with -1 counts as -1. Numeric
        /// sizes follow the type width, and Bool and Bit take one byte each.
        /// </summary>
        public static int GetByteSize(RalretraArgument dest)
        {
            switch (dest.Type.SimpleType)
            {
                case RalretraSimpleType.Ascii:
                case RalretraSimpleType.ByteArray:
                    return dest.Length;
                case RalretraSimpleType.Bool:
                case RalretraSimpleType.Bit:
                    return 1;
                case RalretraSimpleType.Int8:
                    return 1;
                case RalretraSimpleType.UInt8:
                    return 1;
                case RalretraSimpleType.Int16:
                    return 2;
                case RalretraSimpleType.UInt16:
                    return 2;
                case RalretraSimpleType.Int32:
                    return 4;
                case RalretraSimpleType.UInt32:
                    return 4;
                case RalretraSimpleType.Float:
                    return 4;
                case RalretraSimpleType.BitArray:
                default:
                    throw new NotSupportedException("Data type " + dest.Type.Name + " is not supported.");
            }
        }
    }
}
