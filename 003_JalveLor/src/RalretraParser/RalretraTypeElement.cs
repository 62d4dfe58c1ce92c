/*
 * Models one type from a Ralretra definition: a base simple type plus optional enum elements, bit
 * fields, range, postfix and size. FromJsonObject builds it from its JSON form and resolves each
 * bit field's type through a RalretraTypeElementDictionary, which must already hold those types.
 * The element then turns user text into integer or enum values, and turns values back into enum
 * keys, descriptions and per-bit texts. Values are combined and split with bitwise operations on
 * 64-bit integers and then narrowed to the declared width, so the simple type decides signedness
 * and range throughout.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using JalveLor.Exceptions;
using JalveLor.RalretraParser.Json;

namespace JalveLor.RalretraParser
{
    public class RalretraTypeElement
    {
        /// <summary>
        /// Raw size as assigned; Size reads through it and substitutes a default for bits.
        /// </summary>
        private int _size = 0;
        /// <summary>
        /// Types with this name are never treated as integers: TryConvertToIntegerType refuses them
        /// and IsPlainInteger returns false for them.
        /// </summary>
        internal const string DurationTypeName = "tDuration";

        [DefaultValue("")]
        public string Name { get; set; } = string.Empty;
        [DefaultValue("")]
        public string Type { get; set; } = string.Empty;
        [JsonIgnore]
        public List<RalretraTypeEnumElement> EnumElements { get; set; } = new List<RalretraTypeEnumElement>();
        [JsonIgnore]
        public List<RalretraTypeBitElement> BitValues { get; set; } = new List<RalretraTypeBitElement>();
        [JsonIgnore]
        public RalretraArgument? ParentArgument { get; set; }
        [JsonIgnore]
        public RalretraRange Range { get; set; } = new RalretraRange();

        [DefaultValue("")]
        public string Postfix { get; set; } = string.Empty;

        [JsonIgnore]
        public string Description { get; set; } = string.Empty;
        [JsonConverter(typeof(StringEnumConverter))]
        public RalretraSimpleType SimpleType { get; set; } = RalretraSimpleType.NotFound;

        /// <summary>
        /// A Bit type with no size set counts as one bit wide; any other value is returned as set.
        /// For example, Bit with 0 gives 1, Bit with 3 gives 3 and UInt8 with 0 gives 0.
        /// </summary>
        [JsonIgnore]
        public int Size { get { return (SimpleType == RalretraSimpleType.Bit && _size == 0) ? 1 : _size; } set { _size = value; } }

        /// <summary>
        /// Enum and bit status follow from whether the lists hold any elements, not from a separate
        /// flag.
        /// </summary>
        [JsonIgnore]
        public bool IsEnum { get { return this.EnumElements.Count > 0; } }
        [JsonIgnore]
        public bool IsBit { get { return this.BitValues.Count > 0; } }
        /// <summary>
        /// Null means combining is not allowed; the parse and lookup methods treat it like false.
        /// </summary>
        public bool? EnumAllowedToCombine { get; set; }

        /// <summary>
        /// Parses the text form of objectValue with the TryParse of the CLR type that matches
        /// SimpleType, so the range check comes from that type: "300" fails for UInt8 and "-1"
        /// fails for UInt16, while "200" gives a boxed byte 200. The result is boxed at that exact
        /// width, which is why CombineEnumValues passes its 64-bit result back through here.
        /// </summary>
        public bool TryConvertToIntegerType(object objectValue, out object convertedValue)
        {
            // On every false return the out value stays null.
            convertedValue = null;
            string inputStringValue = objectValue.ToString();
            // Empty text and the duration type stop here, before any parsing.
            if (string.IsNullOrEmpty(inputStringValue) || Name == DurationTypeName)
            {
                return false;
            }

            switch (this.SimpleType)
            {
                case RalretraSimpleType.UInt8:
                    {
                        if (byte.TryParse(inputStringValue, out byte convertedByte))
                        {
                            convertedValue = convertedByte;
                            return true;
                        }
                        return false;
                    }
                case RalretraSimpleType.UInt16:
                    {
                        if (ushort.TryParse(inputStringValue, out ushort convertedUShort))
                        {
                            convertedValue = convertedUShort;
                            return true;
                        }
                        return false;
                    }
                case RalretraSimpleType.UInt32:
                    {
                        if (uint.TryParse(inputStringValue, out uint convertedUInt))
                        {
                            convertedValue = convertedUInt;
                            return true;
                        }
                        return false;
                    }
                case RalretraSimpleType.UInt64:
                    {
                        if (ulong.TryParse(inputStringValue, out ulong convertedULong))
                        {
                            convertedValue = convertedULong;
                            return true;
                        }
                        return false;
                    }
                case RalretraSimpleType.Int8:
                    {
                        if (sbyte.TryParse(inputStringValue, out sbyte convertedSbyte))
                        {
                            convertedValue = convertedSbyte;
                            return true;
                        }
                        return false;
                    }
                case RalretraSimpleType.Int16:
                    {
                        if (short.TryParse(inputStringValue, out short convertedShort))
                        {
                            convertedValue = convertedShort;
                            return true;
                        }
                        return false;
                    }
                case RalretraSimpleType.Int32:
                    {
                        if (int.TryParse(inputStringValue, out int convertedInt))
                        {
                            convertedValue = convertedInt;
                            return true;
                        }
                        return false;
                    }
                case RalretraSimpleType.Int64:
                    {
                        if (long.TryParse(inputStringValue, out long convertedLong))
                        {
                            convertedValue = convertedLong;
                            return true;
                        }
                        return false;
                    }
                // Non-integer simple types, including Bit and NotFound, never convert.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Finds the first enum element whose Key equals inputValue exactly (case-sensitive) and
        /// returns its stored value. Unlike TryParseEnumValue, it accepts no numbers and no '|'
        /// combinations. On failure the out value is a boxed int -1, also for non-enum types.
        /// </summary>
        public bool TryConvertToRalretraEnumValue(string inputValue, out object convertedValue)
        {
            if (IsEnum)
            {
                foreach (RalretraTypeEnumElement enumElement in EnumElements)
                {
                    if (enumElement.Key == inputValue)
                    {
                        convertedValue = enumElement.Value;
                        return true;
                    }
                }
            }
            convertedValue = -1;
            return false;
        }

        /// <summary>
        /// Returns the value of the enum element whose name (in the *.ralretra file)
        /// matches <param ref="text">, depending on whether it is
        /// enum combinable or not (i.e. if it has the attribute 'allowedToCombine').
        ///
        /// If it is an enum combinable (i.e. 'allowedToCombine = true'), the value
        /// is combined from all the '|'-separated names found in the <param ref="text">.
        /// A name may be the exact name of an enum element, or the integer value of one.
        ///
        /// Exception is thrown in case of <param ref="text"> holding more than one
        /// name, if the enum is not a combinable one.
        ///
        /// In the case of <param ref="text"> not matching any of the enum-element
        /// Names, it is parsed as an integer if the enum is a combinable one.
        /// </summary>
        /// <param ref="text"></param>
        /// <param ref="value"></param>
        /// <returns></returns>
        public bool TryParseEnumValue(string text, out object? value)
        {
            value = null;

            // Non-enum types return false before the text is split.
            if (!IsEnum) return false;

            string[] enumStrings = text.SplitTrim('|');

            // Several parts throw only when combining is not allowed; a single part never throws
            // here. For example, "A|B" on a non-combinable type raises ArgumentException.
            if (enumStrings.Length > 1 && !(EnumAllowedToCombine ?? false))
            {
                throw new ArgumentException($"Type \"{Name}\" cannot use combined enum values: {text}", nameof(text));
            }

            // An element is kept when any part matches it, either by key ignoring case or by a
            // decimal or 0x hex number equal to its value. Elements keep the order of EnumElements
            // and each appears at most once. Parts that match nothing are dropped, so "A|junk"
            // gives A's value alone.
            RalretraTypeEnumElement[] selectedEnumElements = EnumElements.Where(e => enumStrings.Any(e.MatchesStringValue)).ToArray();

            // The matched values are ORed together and narrowed to the declared type.
            if (selectedEnumElements.Length > 0)
            {
                value = CombineEnumValues(selectedEnumElements);
                return true;
            }
            else if ((EnumAllowedToCombine ?? false) && TryConvertToIntegerType(text, out object? convertedValue))
            {
                // Reached only for combinable types when no part matched; the whole text must then
                // parse as the declared integer type. With elements 4 and 8 on UInt8, "12" matches
                // neither element and comes back as byte 12.
                value = convertedValue;
                return true;
            }

            // an invalid user-input was given (string or integer) that cannot
            // be mapped with any enum-element. (It is not an Exception due to
            // backward compatibility.)
            return false;
        }

        /// <summary>
        /// ORs the selected values in a 64-bit accumulator, then narrows the result through
        /// TryConvertToIntegerType. For UInt8 elements 1 and 4 the accumulator is 5UL, and its text
        /// "5" parses back to byte 5. When narrowing fails, such as for the duration type, the
        /// returned value is null.
        /// </summary>
        private object CombineEnumValues(RalretraTypeEnumElement[] selectedEnumElements)
        {
            object combinedEnumValue;
            // Unsigned types accumulate in ulong and signed ones in long, since Convert.ToUInt64
            // throws on negative values and Convert.ToInt64 throws on values above long.MaxValue.
            if (IsUnsignedType())
            {
                ulong combinedEnumValueULong = 0;
                foreach (RalretraTypeEnumElement enumElement in selectedEnumElements)
                {
                    combinedEnumValueULong |= Convert.ToUInt64(enumElement.Value);
                }
                combinedEnumValue = combinedEnumValueULong;
            }
            else
            {
                long combinedEnumValueLong = 0;
                foreach (RalretraTypeEnumElement enumElement in selectedEnumElements)
                {
                    combinedEnumValueLong |= Convert.ToInt64(enumElement.Value);
                }
                combinedEnumValue = combinedEnumValueLong;
            }

            TryConvertToIntegerType(combinedEnumValue, out object finalValue);
            return finalValue;
        }

        /// <summary>
        /// True only for the four unsigned integer kinds; every other simple type, Bit included,
        /// takes the signed path.
        /// </summary>
        private bool IsUnsignedType()
        {
            switch (SimpleType)
            {
                case RalretraSimpleType.UInt8:
                case RalretraSimpleType.UInt16:
                case RalretraSimpleType.UInt32:
                case RalretraSimpleType.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The lists are new but hold the same element objects, ParentArgument is shared, and only
        /// Range is deep-copied through its own Clone. Size is copied through its getter, so a Bit
        /// whose size was unset gets an explicit size of 1 in the copy.
        /// </summary>
        public RalretraTypeElement Clone()
        {
            return new RalretraTypeElement
            {
                BitValues = new List<RalretraTypeBitElement>(BitValues),
                Description = Description,
                EnumElements = new List<RalretraTypeEnumElement>(EnumElements),
                Name = Name,
                ParentArgument = ParentArgument,
                Postfix = Postfix,
                Range = Range.Clone(),
                SimpleType = SimpleType,
                Type = Type,
                Size = Size,
                EnumAllowedToCombine = EnumAllowedToCombine
            };
        }

        /// <summary>
        /// An element equal to the whole value wins first, so with elements 1, 2 and 3 the value 3
        /// yields only element 3, not 1 and 2. Only combinable types then fall back to splitting
        /// into bits; others with no exact match get an empty collection.
        /// </summary>
        private IReadOnlyCollection<RalretraTypeEnumElement> GetMatchingEnumElements(object value)
        {
            RalretraTypeEnumElement exactMatch = EnumElements.FirstOrDefault(e => e.MatchesIntegerValue(value));
            if (exactMatch != null) return new[] { exactMatch };

            if (EnumAllowedToCombine == true)
            {
                return SplitCombinedEnumValue(value);
            }

            return Array.Empty<RalretraTypeEnumElement>();
        }

        /// <summary>
        /// Selects every element whose bits are all set in value. With elements 1, 2 and 4, the
        /// value 6 yields 2 and 4, and bits that no element covers are ignored. Zero-valued
        /// elements are skipped, because zero would be contained in any value.
        /// </summary>
        private IReadOnlyCollection<RalretraTypeEnumElement> SplitCombinedEnumValue(object value)
        {
            List<RalretraTypeEnumElement> result = new();

            if (IsUnsignedType())
            {
                ulong combinedValue = Convert.ToUInt64(value);
                foreach (var enumElement in EnumElements)
                {
                    ulong enumValue = Convert.ToUInt64(enumElement.Value);
                    if (enumValue != 0 && (combinedValue & enumValue) == enumValue)
                    {
                        result.Add(enumElement);
                    }
                }
            }
            else
            {
                long combinedValue = Convert.ToInt64(value);
                foreach (var enumElement in EnumElements)
                {
                    long enumValue = Convert.ToInt64(enumElement.Value);
                    if (enumValue != 0 && (combinedValue & enumValue) == enumValue)
                    {
                        result.Add(enumElement);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Matched descriptions are joined with " | "; no match gives an empty string.
        /// </summary>
        public string EnumDescriptionFromValue(object value)
        {
            var enumElements = GetMatchingEnumElements(value);

            return String.Join(" | ", enumElements.Select(e => e.Description));
        }

        public string EnumKeyFromValue(object value)
        {
            var enumElements = GetMatchingEnumElements(value);

            return String.Join(" | ", enumElements.Select(el => el.Key));
        }

        /// <summary>
        /// Gives "Name (SimpleType)", or just the simple type such as "UInt8" when Name is empty.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? SimpleType.ToString() : $"{Name} ({SimpleType.ToString()})";
        }

        /// <summary>
        /// Reads each bit field in BitValues order, starting from the least significant bit, with
        /// each field taking Size bits. With a one-bit field a and a two-bit enum field b under
        /// parent argument P, the byte 5 (binary 101) gives "P.a: 1" from bit 0, then (5 &gt;&gt;
        /// 1) &amp; 3 = 2 is looked up in b's enum. Fields wider than one bit that are not enums
        /// still advance the position but add no line. ParentArgument must be set whenever a field
        /// produces a line.
        /// </summary>
        public List<string> BitDescriptionFromValue(byte value)
        {
            List<string> retVal = new List<string>();
            int i = 0; //Counts buts, to create a right shifting (i.e. get data from right to left)
            foreach (RalretraTypeBitElement bit in BitValues)
            {
                ulong data = (((ulong)value >> i) & BitMask(bit.Type.Size)); //Create bit-shifted bitmask to compare with
                i += bit.Type.Size;
                // Single-bit fields print 0 or 1 rather than a description.
                if (bit.Type.Size == 1)
                {
                    retVal.Add(data > 0 ? ParentArgument!.Name + "." + bit.Key + ": 1" : ParentArgument!.Name + "." + bit.Key + ": 0");
                }
                else if (bit.Type.IsEnum)
                {
                    // The masked field is passed as int and compared against the enum values
                    // through 64-bit conversion.
                    string enumDescription = bit.Type.EnumDescriptionFromValue((int)data);
                    string res = ParentArgument!.Name + "." + bit.Key + ": " + enumDescription;
                    retVal.Add(res);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Every type named in Bits must already be in types, or LookupRalretraType throws.
        /// </summary>
        internal static RalretraTypeElement FromJsonObject(RalretraTypeElementJson ralretraTypeElementJson, RalretraTypeElementDictionary types)
        {
            // The type string is converted first because the enum values below are cast using this
            // simple type.
            var simpleType = RalretraArgument.StringToRalretraType(ralretraTypeElementJson.Type);
            var range = new RalretraRange();
            if (ralretraTypeElementJson.Range != null)
            {
                range.Start = ralretraTypeElementJson.Range.Start;
                range.Stop = ralretraTypeElementJson.Range.Stop;
                range.Type = ralretraTypeElementJson.Range.Type;
                range.Get = ralretraTypeElementJson.Range.Get;
                // Dictionary and length descriptions are read only for a range of type
                // "dictionary" and are ignored for any other range type, while Params below is
                // copied for all.
                if (range.Type == "dictionary")
                {
                    if (ralretraTypeElementJson.Range.Dictionary != null)
                    {
                        range.Dictionary = new RalretraDictionary
                        {
                            Value = ralretraTypeElementJson.Range.Dictionary.Value,
                            Key = ralretraTypeElementJson.Range.Dictionary.Key,
                            Get = ralretraTypeElementJson.Range.Dictionary.Get
                        };
                    }
                    if (ralretraTypeElementJson.Range.Length != null)
                    {
                        range.Length = new RalretraLength
                        {
                            Get = ralretraTypeElementJson.Range.Length.Get,
                            Params = ralretraTypeElementJson.Range.Length.Params.ToList()
                        };
                    }
                }
                if (ralretraTypeElementJson.Range.Params != null)
                    range.Params = ralretraTypeElementJson.Range.Params.ToList();
            }

            List<RalretraTypeBitElement> ralretraTypeBitElements = new List<RalretraTypeBitElement>();
            if (ralretraTypeElementJson.Bits != null)
            {
                foreach (BitElementJson bit in ralretraTypeElementJson.Bits)
                {
                    // Built-in simple type names come back as bare elements; other names are
                    // resolved through their chain of definitions.
                    RalretraTypeElement sbitTypeElement = types.LookupRalretraType(bit.Type);
                    // Using the description pulled up the tree enables Ralretra.json files to
                    // not have to repeat descriptions for simple bits
                    string bitDescription = sbitTypeElement.IsJustSimpleType() ? bit.Description : sbitTypeElement.Description;
                    ralretraTypeBitElements.Add(new RalretraTypeBitElement
                    {
                        Key = bit.Key,
                        Type = sbitTypeElement,
                        Description = bitDescription
                    });
                }
            }

            // Stays null when the JSON has no enums, even if AllowedToCombine is given.
            bool? enumAllowedToCombine = null;
            List<RalretraTypeEnumElement> enumElements = new();
            if (ralretraTypeElementJson.Enums != null)
            {
                foreach (var enumeration in ralretraTypeElementJson.Enums)
                {

                    // Each value is cast with this element's base simple type, the type that the
                    // combine and split methods later convert from.
                    enumElements.Add(new RalretraTypeEnumElement
                    {
                        Key = enumeration.Key,
                        Value = enumeration.Value.CastToUnderlyingIntegerType(simpleType),
                        Description = enumeration.Description,
                    });
                }
                enumAllowedToCombine = ralretraTypeElementJson.AllowedToCombine;
            }

            // Size is taken from JSON as is; for Bit types a 0 here still reads back as 1 through
            // the Size getter.
            return new RalretraTypeElement
            {
                Name = ralretraTypeElementJson.Name,
                Type = ralretraTypeElementJson.Type,
                Description = ralretraTypeElementJson.Description,
                Postfix = ralretraTypeElementJson.Postfix,
                SimpleType = simpleType,
                Size = ralretraTypeElementJson.Size,
                Range = range,
                BitValues = ralretraTypeElementJson.Bits == null ? new() : ralretraTypeBitElements,
                EnumElements = enumElements,
                EnumAllowedToCombine = enumAllowedToCombine
            };
        }

        internal bool IsPlainInteger()
        {
            return SimpleType.IsInteger() && !this.IsEnum && this.Name != DurationTypeName;
        }

        /// <summary>
        /// True for the bare elements that LookupRalretraType builds for built-in names.
        /// </summary>
        private bool IsJustSimpleType()
        {
            return string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(Type);
        }

        /// <summary>
        /// Gives a mask of the lowest size bits: size 1 gives 1, size 3 gives 0x7 and size 64 gives
        /// all ones.
        /// </summary>
        private ulong BitMask(int size)
        {
            return 0xFFFFFFFFFFFFFFFF >> (64 - size);
        }
    }
}
