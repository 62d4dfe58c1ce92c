using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JalveLor.Exceptions;

namespace JalveLor.RalretraParser
{
    /// <summary>
    /// A typed parameter of a RALRETRA element. Value holds what the decoders, the parser or a caller
    /// put there (a byte for uint8, a ushort for uint16, a string for ascii, a byte[] for byteArray and
    /// so on); the ValueAs* getters convert it to the form asked for.
    /// </summary>
    public class RalretraArgument
    {
        /// <summary>
        /// The type names of the definition files, e.g. "uint8" or "byteArray".
        /// </summary>
        private static readonly Dictionary<string, RalretraSimpleType> TypeNames = new(StringComparer.OrdinalIgnoreCase)
        {
            { "ascii", RalretraSimpleType.Ascii },
            { "byteArray", RalretraSimpleType.ByteArray },
            { "bool", RalretraSimpleType.Bool },
            { "uint8", RalretraSimpleType.UInt8 },
            { "uint16", RalretraSimpleType.UInt16 },
            { "uint32", RalretraSimpleType.UInt32 },
            { "uint64", RalretraSimpleType.UInt64 },
            { "int8", RalretraSimpleType.Int8 },
            { "int16", RalretraSimpleType.Int16 },
            { "int32", RalretraSimpleType.Int32 },
            { "int64", RalretraSimpleType.Int64 },
            { "bit", RalretraSimpleType.Bit },
            { "unixTime", RalretraSimpleType.UnixTime },
            { "roboticsVersion", RalretraSimpleType.RoboticsVersion },
            { "ucs2", RalretraSimpleType.UCS2 },
            { "dateTime", RalretraSimpleType.DateTime },
            { "float", RalretraSimpleType.Float },
        };

        public string Name { get; set; } = string.Empty;

        public RalretraTypeElement Type { get; set; } = new RalretraTypeElement();

        /// <summary>
        /// Fixed length of ascii (characters), ucs2 (characters) and byteArray (bytes) values; 0 means
        /// variable length.
        /// </summary>
        public int Length { get; set; }

        public List<string> Tags { get; set; } = new List<string>();

        public object Value { get; set; }

        /// <summary>
        /// Returns NotFound for a name that is not a simple type, e.g. a typedef name.
        /// </summary>
        public static RalretraSimpleType StringToRalretraType(string typeName)
        {
            return typeName != null && TypeNames.TryGetValue(typeName, out var simpleType) ? simpleType : RalretraSimpleType.NotFound;
        }

        public static string RalretraTypeToString(RalretraSimpleType simpleType)
        {
            return TypeNames.FirstOrDefault(t => t.Value == simpleType).Key ?? simpleType.ToString();
        }

        public string ValueAsString => Value switch
        {
            null => string.Empty,
            string text => text,
            byte[] bytes => bytes.ToHexString(),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => Value.ToString()
        };

        /// <summary>
        /// The value as command text, null when there is none. Text that is no number for a number
        /// type throws FormatException.
        /// </summary>
        public string ValueAsText
        {
            get
            {
                if (Value == null)
                {
                    return null;
                }

                return Type.SimpleType switch
                {
                    RalretraSimpleType.Ascii or RalretraSimpleType.UCS2 or RalretraSimpleType.ByteArray or RalretraSimpleType.DateTime => ValueAsString,
                    RalretraSimpleType.Bool => ValueAsBool.ToString(),
                    RalretraSimpleType.Float => ValueAsSingle.ToString(CultureInfo.InvariantCulture),
                    RalretraSimpleType.UInt64 => ValueAsUInt64.ToString(CultureInfo.InvariantCulture),
                    RalretraSimpleType.NotFound => ValueAsString,
                    _ => ValueAsInt64.ToString(CultureInfo.InvariantCulture)
                };
            }
        }

        public byte[] ValueAsByteArray => Value switch
        {
            null => Array.Empty<byte>(),
            byte[] bytes => bytes,
            string text => text.HexStringToBytes(),
            _ => throw new InvalidCastException($"{Name}: {Value.GetType().Name} is no byte array")
        };

        public bool ValueAsBool => Convert.ToBoolean(Number, CultureInfo.InvariantCulture);
        public byte ValueAsUInt8 => Convert.ToByte(Number, CultureInfo.InvariantCulture);
        public ushort ValueAsUInt16 => Convert.ToUInt16(Number, CultureInfo.InvariantCulture);
        public uint ValueAsUInt32 => Convert.ToUInt32(Number, CultureInfo.InvariantCulture);
        public ulong ValueAsUInt64 => Convert.ToUInt64(Number, CultureInfo.InvariantCulture);
        public sbyte ValueAsInt8 => Convert.ToSByte(Number, CultureInfo.InvariantCulture);
        public short ValueAsInt16 => Convert.ToInt16(Number, CultureInfo.InvariantCulture);
        public int ValueAsInt32 => Convert.ToInt32(Number, CultureInfo.InvariantCulture);
        public long ValueAsInt64 => Convert.ToInt64(Number, CultureInfo.InvariantCulture);
        public float ValueAsSingle => Convert.ToSingle(Number, CultureInfo.InvariantCulture);

        /// <summary>
        /// A unix time (seconds since 1970, UTC) as a UTC date.
        /// </summary>
        public DateTime ValueAsDateTime => Value is DateTime dateTime ? dateTime : DateTimeOffset.FromUnixTimeSeconds(ValueAsInt64).UtcDateTime;

        /// <summary>
        /// The value in the CLR type of the simple type, for scripts: a byte for uint8, a string for
        /// ascii, a bool for bool and so on.
        /// </summary>
        public object ValueAsDynamic
        {
            get
            {
                if (Value == null)
                {
                    return null;
                }

                return Type.SimpleType switch
                {
                    RalretraSimpleType.Bool => ValueAsBool,
                    RalretraSimpleType.UInt8 => ValueAsUInt8,
                    RalretraSimpleType.UInt16 or RalretraSimpleType.RoboticsVersion => ValueAsUInt16,
                    RalretraSimpleType.UInt32 or RalretraSimpleType.UnixTime => ValueAsUInt32,
                    RalretraSimpleType.UInt64 => ValueAsUInt64,
                    RalretraSimpleType.Int8 => ValueAsInt8,
                    RalretraSimpleType.Int16 => ValueAsInt16,
                    RalretraSimpleType.Int32 or RalretraSimpleType.Bit => ValueAsInt32,
                    RalretraSimpleType.Int64 => ValueAsInt64,
                    RalretraSimpleType.Float => ValueAsSingle,
                    RalretraSimpleType.ByteArray => ValueAsByteArray,
                    RalretraSimpleType.Ascii or RalretraSimpleType.UCS2 => ValueAsString,
                    _ => Value
                };
            }
        }

        /// <summary>
        /// The value as a type: a unix time becomes a UTC DateTime and a robotics version a Version
        /// (major in the high byte); any other value is returned as it is.
        /// </summary>
        public object ValueAsObject => Value == null ? null : Type.SimpleType switch
        {
            RalretraSimpleType.UnixTime => ValueAsDateTime,
            RalretraSimpleType.RoboticsVersion => Value as Version ?? new Version(ValueAsUInt16 >> 8, ValueAsUInt16 & 0xFF),
            _ => Value
        };

        /// <summary>
        /// The enum key(s) of the value, empty when the type is no enum or there is no value.
        /// </summary>
        public string EnumKeyValue => Type.IsEnum && Value != null ? Type.EnumKeyFromValue(Value) : string.Empty;

        /// <summary>
        /// The value as shown to a reader: enum descriptions (else keys), bit fields, hex bytes, dates,
        /// versions; numbers as plain numbers.
        /// </summary>
        public string DescriptiveValue
        {
            get
            {
                if (Value == null)
                {
                    return string.Empty;
                }

                if (Type.IsEnum)
                {
                    var description = Type.EnumDescriptionFromValue(Value);
                    return string.IsNullOrWhiteSpace(description.Replace("|", "")) ? EnumKeyValue : description;
                }

                if (Type.IsBit)
                {
                    Type.ParentArgument ??= this;
                    return string.Join(", ", Type.BitDescriptionFromValue(ValueAsUInt8));
                }

                return Type.SimpleType switch
                {
                    RalretraSimpleType.UnixTime => ValueAsDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    RalretraSimpleType.RoboticsVersion => ((Version)ValueAsObject).ToString(),
                    _ => ValueAsText
                };
            }
        }

        public string DescriptiveString => $"{Name}: {DescriptiveValue}";

        /// <summary>
        /// Number of bytes the value takes on the wire: Length characters of two bytes for ucs2,
        /// Length for ascii and byte arrays, the size of the number otherwise.
        /// </summary>
        public int GetInternalLength()
        {
            return Type.SimpleType switch
            {
                RalretraSimpleType.UCS2 => Length * 2,
                RalretraSimpleType.Bool or RalretraSimpleType.UInt8 or RalretraSimpleType.Int8 => 1,
                RalretraSimpleType.UInt16 or RalretraSimpleType.Int16 or RalretraSimpleType.RoboticsVersion => 2,
                RalretraSimpleType.UInt32 or RalretraSimpleType.Int32 or RalretraSimpleType.UnixTime or RalretraSimpleType.Float => 4,
                RalretraSimpleType.UInt64 or RalretraSimpleType.Int64 => 8,
                _ => Length
            };
        }

        /// <summary>
        /// The type is cloned and points back at the clone; a byte array value is copied.
        /// </summary>
        public RalretraArgument CloneArgument()
        {
            var clone = new RalretraArgument
            {
                Name = Name,
                Type = Type.Clone(),
                Length = Length,
                Tags = Tags?.ToList() ?? new List<string>(),
                Value = Value is byte[] bytes ? bytes.ToArray() : Value,
            };
            clone.Type.ParentArgument = clone;
            return clone;
        }

        public T CastValue<T>()
        {
            return (T)CastValue(typeof(T));
        }

        public bool TryCastValue<T>(out T value)
        {
            var success = TryCastValue(typeof(T), out var objectValue);
            value = success ? (T)objectValue : default;
            return success;
        }

        /// <summary>
        /// False when there is no value or it does not convert to the type asked for.
        /// </summary>
        public bool TryCastValue(Type type, out object value)
        {
            value = null;
            if (Value == null)
            {
                return false;
            }

            try
            {
                value = CastValue(type);
                return true;
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the value can become the value of this argument: text for text types, bytes for
        /// byte arrays, a number inside the range of the number type (for an enum that cannot combine,
        /// one of its values), a bool for bool.
        /// </summary>
        public bool CanAssignValue(object value)
        {
            return TryConvertValue(value, out _);
        }

        /// <summary>
        /// Converts the value (or its text: enum keys, hex bytes, "0x" numbers) to the type of this
        /// argument and assigns it. Throws JalveLorException when it can not.
        /// </summary>
        public void SafeAssignValue(object value)
        {
            if (!TryConvertValue(value, out var converted))
            {
                throw new JalveLorException($"Value '{value}' can not be assigned to {Name} of type {Type}");
            }

            Value = converted;
        }

        public override string ToString() => DescriptiveString;

        /// <summary>
        /// The value as something Convert takes for a number: a date becomes unix seconds and a
        /// version its two bytes.
        /// </summary>
        private object Number => ToNumber(Value);

        private static object ToNumber(object value) => value switch
        {
            DateTime dateTime => new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc)).ToUnixTimeSeconds(),
            Version version => (version.Major << 8) | version.Minor,
            _ => value
        };

        private object CastValue(Type type)
        {
            var targetType = Nullable.GetUnderlyingType(type) ?? type;
            if (targetType.IsInstanceOfType(Value))
            {
                return Value;
            }

            if (targetType == typeof(string))
            {
                return Type.IsEnum ? EnumKeyValue : ValueAsString;
            }

            if (targetType == typeof(byte[]))
            {
                return ValueAsByteArray;
            }

            if (targetType == typeof(DateTime) || targetType == typeof(Version))
            {
                return ValueAsObject is { } typed && targetType.IsInstanceOfType(typed) ? typed : throw new InvalidCastException($"{Name} is no {targetType.Name}");
            }

            if (targetType.IsEnum)
            {
                return Enum.ToObject(targetType, Number);
            }

            return Convert.ChangeType(Number, targetType, CultureInfo.InvariantCulture);
        }

        private bool TryConvertValue(object value, out object converted)
        {
            converted = null;
            if (value == null)
            {
                return false;
            }

            var text = value as string;
            switch (Type.SimpleType)
            {
                case RalretraSimpleType.Ascii:
                case RalretraSimpleType.UCS2:
                    converted = text;
                    return text != null;

                case RalretraSimpleType.ByteArray:
                    if (value is byte[] bytes)
                    {
                        converted = bytes;
                        return true;
                    }

                    if (text != null && text.TryParseHexStringToBytes(out bytes))
                    {
                        converted = bytes;
                        return true;
                    }

                    return false;

                case RalretraSimpleType.Bool:
                    if (value is bool || bool.TryParse(text, out _))
                    {
                        converted = Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                        return true;
                    }

                    if (TryConvertToInteger(value, RalretraSimpleType.UInt8, out var number) && (byte)number <= 1)
                    {
                        converted = (byte)number == 1;
                        return true;
                    }

                    return false;

                case RalretraSimpleType.Float:
                    if (value is bool || value is byte[])
                    {
                        return false;
                    }

                    return TryConvert(() => Convert.ToSingle(value, CultureInfo.InvariantCulture), out converted);

                case RalretraSimpleType.DateTime:
                    if (value is DateTime)
                    {
                        converted = value;
                        return true;
                    }

                    var parsedDate = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var dateTime);
                    converted = dateTime;
                    return parsedDate;

                case RalretraSimpleType.NotFound:
                    return false;
            }

            // The number types; enums take their keys too.
            if (Type.IsEnum && text != null && !text.StartsWith("0x"))
            {
                return Type.TryParseEnumValue(text, out converted) && converted != null;
            }

            if (!TryConvertToInteger(ToNumber(value), UnderlyingIntegerType(), out converted))
            {
                return false;
            }

            // An enum that can not combine takes only its own values.
            var enumValue = converted;
            return !Type.IsEnum || Type.EnumAllowedToCombine == true || Type.EnumElements.Any(e => e.MatchesIntegerValue(enumValue));
        }

        private RalretraSimpleType UnderlyingIntegerType()
        {
            return Type.SimpleType switch
            {
                RalretraSimpleType.UnixTime => RalretraSimpleType.UInt32,
                RalretraSimpleType.RoboticsVersion => RalretraSimpleType.UInt16,
                RalretraSimpleType.Bit => RalretraSimpleType.Int32,
                _ => Type.SimpleType
            };
        }

        /// <summary>
        /// Decimal text or numbers go through RalretraTypeElement.TryConvertToIntegerType, which
        /// refuses values outside the type; "0x" text is read as hex first.
        /// </summary>
        private static bool TryConvertToInteger(object value, RalretraSimpleType simpleType, out object converted)
        {
            converted = null;
            if (value is bool or byte[] || (value is float or double or decimal && Convert.ToDecimal(value) % 1 != 0))
            {
                return false;
            }

            if (value is string text && text.StartsWith("0x"))
            {
                if (!ulong.TryParse(text[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hexValue))
                {
                    return false;
                }

                value = hexValue;
            }
            else if (value is float or double or decimal)
            {
                value = Convert.ToDecimal(value).ToString("F0", CultureInfo.InvariantCulture);
            }

            return new RalretraTypeElement { SimpleType = simpleType }.TryConvertToIntegerType(value, out converted);
        }

        private static bool TryConvert(Func<object> convert, out object converted)
        {
            try
            {
                converted = convert();
                return true;
            }
            catch (Exception e) when (e is InvalidCastException or FormatException or OverflowException)
            {
                converted = null;
                return false;
            }
        }
    }
}
