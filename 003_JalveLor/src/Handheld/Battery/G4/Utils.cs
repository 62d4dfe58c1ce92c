/*
 * Encodes request parameters into bytes and decodes reply bytes into arguments for RalretraElement
 * commands. Protocol and in-parameter values are looked up with helpers that either throw or
 * return -1 when a key is missing. WriteCanParameters writes a 32-bit CAN header built from can_id
 * and rx_id, leaves the id parameters out of the payload, writes multi-byte values and the header
 * reversed from BitConverter order, and adds a one-byte length. WriteParameters writes every in
 * parameter in BitConverter's host order with no header or length. ReadParameter decodes one out
 * parameter at an offset and returns how many bytes it used, with GetByteSize supplying sizes and
 * sums.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using JalveLor.RalretraParser;

namespace JalveLor.Handheld.Battery.G4
{
    public static class Utils
    {
        /// <summary>
        /// A missing key gives false; the comparison ignores case, so "True" and "TRUE" count,
        /// while "1" does not.
        /// </summary>
        public static bool GetProtocolBool(RalretraElement element, string key)
        {
            return element.Protocol.ContainsKey(key) && element.Protocol[key].ToLower() == "true";
        }


        /// <summary>
        /// Values starting with "0x" are parsed as base 16 ("0x10" gives 16) and anything else as
        /// base 10 ("10" gives 10), so "0X10" reaches the decimal parse and throws FormatException.
        /// A missing key throws NullReferenceException unless throwExceptionWhenNotFound is false,
        /// in which case -1 comes back and cannot be told apart from a stored -1.
        /// </summary>
        public static int GetProtcolInt(RalretraElement element, string key, bool throwExceptionWhenNotFound = true)
        {
            Dictionary<string, string> protocols = element.Protocol;
            if (protocols.ContainsKey(key))
            {
                string strval = protocols[key];
                int retval = 0;

                if (strval.StartsWith("0x"))
                {
                    retval = Convert.ToInt32(strval, 16);
                    return retval;
                }

                retval = Convert.ToInt32(strval, 10);
                return retval;
            }

            if (throwExceptionWhenNotFound)
            {
                throw new NullReferenceException(key + " was not defined in protocol.");
            }

            return -1;
        }

        /// <summary>
        /// Same missing-key rule as GetProtcolInt, but the value comes from the in parameter's
        /// ValueAsInt32.
        /// </summary>
        public static int GetInParametersInt(RalretraElement element, string key, bool throwExceptionWhenNotFound = true)
        {
            Dictionary<string, RalretraArgument> inParameters = element.InParameters;
            if (inParameters.ContainsKey(key))
            {
                return inParameters[key].ValueAsInt32;
            }

            if (throwExceptionWhenNotFound)
            {
                throw new NullReferenceException(key + " was not defined in protocol.");
            }

            return -1;
        }

        /// <summary>
        /// Appends to dest four header bytes, then one length byte, then the payload bytes.
        /// </summary>
        public static void WriteCanParameters(RalretraElement element, List<byte> dest)
        {
            // Example: can_id 3 and rx_id 2 give 3 + (2 << 5) = 67, written as 00 00 00 43. For
            // the Ble family rx_id is not read, so the header is can_id alone; a missing can_id,
            // or a missing rx_id outside Ble, throws.
            UInt32 txDestRx = 0x000;
            txDestRx += (UInt32)GetProtcolInt(element, "can_id");

            if (!TargetIsBle(element))
            {
                byte destination = (byte)GetInParametersInt(element, "rx_id");
                txDestRx += ((UInt32)destination << 5);
            }

            // BitConverter yields host order, so reversing puts the most significant byte first on
            // a little-endian host.
            dest.AddRange(BitConverter.GetBytes(txDestRx).Reverse());

            List<byte> parameters = new List<byte>();

            foreach (var keyValue in element.InParameters)
            {
                RalretraArgument arg = keyValue.Value;
                // rx_id and tx_id never go into the payload; rx_id only reaches the device through
                // the header.
                if (arg.Name != "rx_id" && arg.Name != "tx_id")
                {
                    // Types not listed here, such as Bit, add no bytes at all.
                    switch (arg.Type.SimpleType)
                    {
                        case RalretraSimpleType.Ascii:
                            string str = arg.ValueAsString;
                            int len = arg.Length;
                            if (len > 0)
                            {
                                // Fixed-length text is zero-padded to its length in UTF-8 bytes;
                                // text longer than the length is cut to that length.
                                byte[] strBytes = Encoding.UTF8.GetBytes(str);
                                parameters.AddRange(strBytes.Take(len));
                                parameters.AddRange(new byte[Math.Max(len - strBytes.Length, 0)]);
                            }
                            else
                            {
                                // Without a fixed length the text gets a zero terminator: "AB"
                                // becomes 41 42 00.
                                parameters.AddRange(Encoding.UTF8.GetBytes(str));
                                parameters.Add(0);
                            }

                            break;
                        case RalretraSimpleType.ByteArray:
                            int length = arg.Length;
                            if (length > 0)
                            {
                                // A value shorter than Length is zero-padded; a longer one makes
                                // padding negative and the allocation throws.
                                int padding = length - arg.ValueAsByteArray.Length;
                                parameters.AddRange(arg.ValueAsByteArray);
                                parameters.AddRange(new byte[padding]);
                            }
                            else
                            {
                                parameters.AddRange(arg.ValueAsByteArray);
                            }

                            break;
                        case RalretraSimpleType.Bool:
                        case RalretraSimpleType.UInt8:
                            parameters.Add(arg.ValueAsUInt8);
                            break;
                        case RalretraSimpleType.UInt16:
                        case RalretraSimpleType.RoboticsVersion:
                            // Multi-byte values are reversed like the header here, while
                            // WriteParameters keeps host order.
                            parameters.AddRange(BitConverter.GetBytes(arg.ValueAsUInt16).Reverse());
                            break;
                        case RalretraSimpleType.UInt32:
                        case RalretraSimpleType.UnixTime:
                            parameters.AddRange(BitConverter.GetBytes(arg.ValueAsUInt32).Reverse());
                            break;
                        case RalretraSimpleType.UInt64:
                            parameters.AddRange(BitConverter.GetBytes(arg.ValueAsUInt64).Reverse());
                            break;
                        case RalretraSimpleType.Int16:
                            parameters.AddRange(BitConverter.GetBytes(arg.ValueAsInt16).Reverse());
                            break;
                        case RalretraSimpleType.Int32:
                            parameters.AddRange(BitConverter.GetBytes(arg.ValueAsInt32).Reverse());
                            break;
                        case RalretraSimpleType.Int64:
                            parameters.AddRange(BitConverter.GetBytes(arg.ValueAsInt64).Reverse());
                            break;
                        case RalretraSimpleType.Int8:
                            parameters.Add((byte)arg.ValueAsInt8);
                            break;
                    }
                }
            }

            // The length byte counts payload bytes; above 255 it cannot fit and 0 is written, yet
            // the full payload is still appended.
            if (parameters.Count() > 255)
            {
                dest.Add(0);
            }
            else
            {
                dest.Add((byte)parameters.Count());
            }

            dest.AddRange(parameters);
        }

        /// <summary>
        /// The comparison is case-sensitive, so only the exact family name "Ble" matches.
        /// </summary>
        private static bool TargetIsBle(RalretraElement element)
        {
            return element.Family == "Ble";
        }

        /// <summary>
        /// Writes every in parameter, rx_id and tx_id included, in dictionary order with no header
        /// or length byte; multi-byte values keep BitConverter's host order, so a UInt16 of 0x1234
        /// becomes 34 12 on a little-endian host.
        /// </summary>
        public static void WriteParameters(RalretraElement element, List<byte> dest)
        {
            foreach (var keyValue in element.InParameters)
            {
                RalretraArgument arg = keyValue.Value;
                switch (arg.Type.SimpleType)
                {
                    case RalretraSimpleType.Ascii:
                        string str = arg.ValueAsString;
                        int len = arg.Length;
                        if (len > 0)
                        {
                            byte[] strBytes = Encoding.UTF8.GetBytes(str);
                            dest.AddRange(strBytes.Take(len));
                            dest.AddRange(new byte[Math.Max(len - strBytes.Length, 0)]);
                        }
                        else
                        {
                            dest.AddRange(Encoding.UTF8.GetBytes(str));
                            dest.Add(0);
                        }

                        break;
                    case RalretraSimpleType.ByteArray:
                        int length = arg.Length;
                        if (length > 0)
                        {
                            int padding = length - arg.ValueAsByteArray.Length;
                            dest.AddRange(arg.ValueAsByteArray);
                            dest.AddRange(new byte[padding]);
                        }
                        else
                        {
                            dest.AddRange(arg.ValueAsByteArray);
                        }

                        break;
                    case RalretraSimpleType.Bool:
                    case RalretraSimpleType.UInt8:
                        dest.Add(arg.ValueAsUInt8);
                        break;
                    case RalretraSimpleType.UInt16:
                    case RalretraSimpleType.RoboticsVersion:
                        dest.AddRange(BitConverter.GetBytes(arg.ValueAsUInt16));
                        break;
                    case RalretraSimpleType.UInt32:
                    case RalretraSimpleType.UnixTime:
                        dest.AddRange(BitConverter.GetBytes(arg.ValueAsUInt32));
                        break;
                    case RalretraSimpleType.UInt64:
                        dest.AddRange(BitConverter.GetBytes(arg.ValueAsUInt64));
                        break;
                    case RalretraSimpleType.Int16:
                        dest.AddRange(BitConverter.GetBytes(arg.ValueAsInt16));
                        break;
                    case RalretraSimpleType.Int32:
                        dest.AddRange(BitConverter.GetBytes(arg.ValueAsInt32));
                        break;
                    case RalretraSimpleType.Int64:
                        dest.AddRange(BitConverter.GetBytes(arg.ValueAsInt64));
                        break;
                    case RalretraSimpleType.Int8:
                        dest.Add((byte)arg.ValueAsInt8);
                        break;
                }
            }
        }

        /// <summary>
        /// Sums each argument's fixed size, with optional-tagged ones left out unless asked for.
        /// Ascii or ByteArray entries with Length 0 add 0, and types that
        /// GetByteSize(RalretraArgument) does not know throw.
        /// </summary>
        public static int GetByteSize(Dictionary<string, RalretraArgument> outParameters, bool includeOptional = false)
        {
            return outParameters.Sum(x =>
            {
                if (x.Value.Tags.Contains("optional"))
                {
                    if (includeOptional) // Only adds the size if includeOptional is true.
                    {
                        return GetByteSize(x.Value);
                    }

                    return 0;
                }

                return GetByteSize(x.Value);
            });
        }

        /// <summary>
        /// Returns true at the first argument carrying the optional tag; an empty dictionary gives
        /// false.
        /// </summary>
        public static bool HasOptionalArguments(Dictionary<string, RalretraArgument> args)
        {
            foreach (var outParam in args)
            {
                if (outParam.Value.Tags.Contains("optional"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes one argument starting at offset, stores it in dest.Value and returns the bytes
        /// consumed, so a caller can add the result to offset to reach the next argument.
        /// </summary>
        public static int ReadParameter(byte[] source, RalretraArgument dest, int offset)
        {
            if (dest.Tags != null)
            {
                // A bigEndian tag reverses only this parameter's bytes in a copy of the source, so
                // offset still counts from the start of the original data.
                if (!string.IsNullOrWhiteSpace(dest.Tags.FirstOrDefault(x => x == "bigEndian")))
                {
                    int size = GetByteSize(dest);
                    source = (byte[])source.Clone();
                    // Ascii and ByteArray with Length 0 or -1 have no positive size, so nothing is
                    // reversed for them.
                    if (size > 0)
                    {
                        Array.Reverse(source, offset, size);
                    }
                }
            }

            switch (dest.Type.SimpleType)
            {
                case RalretraSimpleType.ByteArray:
                    int byteLen = dest.Length;
                    // Example: a 10-byte source at offset 4 gives a 6-byte array.
                    if (dest.Length == 0)
                    {
                        // Move to the end of the array.
                        byteLen = source.Length - offset;
                    }

                    byte[] buffer = new byte[byteLen];
                    Array.Copy(source, offset, buffer, 0, byteLen);
                    dest.Value = buffer;
                    return byteLen;
                case RalretraSimpleType.Ascii:

                    int textLength = dest.Length;
                    // Length 0 reads up to the first zero byte or the end of the data; the
                    // terminator is not part of the text but is counted as consumed.
                    if (textLength == 0) // 0 first, because its the most common.
                    {
                        textLength = offset;
                        while (textLength < source.Length && source[textLength] != 0) // read until null in string.
                        {
                            textLength++;
                        }

                        textLength = textLength - offset;
                    }
                    else if (textLength == -1)
                    {
                        // means read rest of array data
                        textLength = source.Length - offset;
                    }

                    dest.Value = Encoding.UTF8.GetString(source, offset, textLength);
                    // Example: bytes 41 42 00 43 at offset 0 stop at index 2, so the text is "AB"
                    // and 3 bytes are consumed; if no zero byte is found the text runs to the end
                    // and no extra byte is counted.
                    return dest.Length == 0 && offset + textLength < source.Length ? textLength + 1 : textLength;
                case RalretraSimpleType.Bool:
                case RalretraSimpleType.Bit:
                    // Bool and Bit read one byte, true when it is nonzero.
                    dest.Value = BitConverter.ToBoolean(source, offset);
                    break;
                case RalretraSimpleType.Int8:
                    dest.Value = (sbyte)source[offset];
                    break;
                case RalretraSimpleType.UInt8:
                    dest.Value = source[offset];
                    break;
                case RalretraSimpleType.Int16:
                    // Multi-byte numbers are read in host order; after a bigEndian reversal on a
                    // little-endian host this means the reply sent its most significant byte
                    // first.
                    dest.Value = BitConverter.ToInt16(source, offset);
                    break;
                case RalretraSimpleType.UInt16:
                    dest.Value = BitConverter.ToUInt16(source, offset);
                    break;
                case RalretraSimpleType.Int32:
                    dest.Value = BitConverter.ToInt32(source, offset);
                    break;
                case RalretraSimpleType.UInt32:
                    dest.Value = BitConverter.ToUInt32(source, offset);
                    break;
                default:
                    throw new NotSupportedException("Data type " + dest.Type.Name + " is not supported.");
            }

            // Fixed-size types consume their GetByteSize, for example 4 bytes for Int32.
            return GetByteSize(dest);
        }

        /// <summary>
        /// Ascii and ByteArray report their declared Length, which can be 0 or -1 for
        /// variable-length values; every other listed type has a fixed size of 1, 2 or 4 bytes, and
        /// unlisted types throw.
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
                default:
                    throw new NotSupportedException("Data type " + dest.Type.Name + " is not supported.");
            }
        }
    }
}
