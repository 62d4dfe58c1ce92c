/*
 * Defines the nested JSON shapes that describe a compiled attribute's parameters and the types
 * they refer to, all mapped to Newtonsoft.Json property names. A parameter is either a simple-type
 * parameter, which carries a base type and length, or a complex one that points at a CompiledType
 * with optional enum values and a numeric range. Either kind may also carry an iterator or
 * dictionary description. The only method, SimpleType.FromArgument, builds one of these shapes
 * from a parsed argument.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace JalveLor.RalretraParser.RalretraAttributeCompilation
{
    public class CompiledAttributeCommand
    {
        /// <summary>
        /// The class is abstract, so Newtonsoft.Json cannot create it by itself; reading relies on
        /// the ParameterJsonConverter named on the class.
        /// </summary>
        [JsonConverter(typeof(ParameterJsonConverter))]
        public abstract class Parameter
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("readonly")]
            public bool IsReadonly { get; set; }
            /// <summary>
            /// False is the default, so a non-index parameter has no index key in the output; a
            /// null iterator or dictionary below is likewise left out.
            /// </summary>
            [JsonProperty("index", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public bool IsIndex { get; set; }
            [JsonProperty("iterator", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public CompiledIterator Iterator { get; set; }
            [JsonProperty("dictionary", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public CompiledDictionaryProperty Dictionary { get; set; }
        }

        public class SimpleTypeParameter : Parameter
        {
            [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
            public RalretraSimpleType Type { get; set; }
            /// <summary>
            /// A length of 0 is omitted from the JSON.
            /// </summary>
            [JsonProperty("length", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public int Length { get; set; }
        }

        public class ComplexTypeParameter : Parameter
        {
            [JsonProperty("type")]
            public CompiledType CompiledType { get; set; }
        }

        public class CompiledType
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("description")]
            public string Description { get; set; }
            [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
            public RalretraSimpleType Type { get; set; }
            [JsonProperty("postfix")]
            public string PostFix { get; set; }
            [JsonProperty("enums", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public List<CompiledTypeEnum> EnumValues { get; set; }
            [JsonProperty("range", DefaultValueHandling = DefaultValueHandling.Ignore)]
            public CompiledRange Range { get; set; }
        }

        public class CompiledTypeEnum
        {
            [JsonProperty("key")]
            public string Key { get; set; }
            [JsonProperty("description")]
            public string Description { get; set; }
            [JsonProperty("value")]
            public object Value { get; set; }
        }

        public class CompiledIterator
        {
            [JsonProperty("get")]
            public string Get { get; set; }
            [JsonProperty("name")]
            public string Name { get; set; }
        }

        public class CompiledRange
        {
            [JsonProperty("start")]
            public long Start { get; set; }
            /// <summary>
            /// This value is read and written under the key "stop", not "end".
            /// </summary>
            [JsonProperty("stop")]
            public long End { get; set; }
        }

        public class CompiledDictionaryProperty
        {
            [JsonProperty("get")]
            public string Get { get; set; }
            [JsonProperty("getParameter")]
            public string GetParameter { get; set; }
            /// <summary>
            /// Key and Value use the flat SimpleType shape, not a full parameter.
            /// </summary>
            [JsonProperty("key")]
            public SimpleType Key { get; set; }
            [JsonProperty("value")]
            public SimpleType Value { get; set; }
        }

        public class SimpleType
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("type")]
            public string Type { get; set; }
            [JsonProperty("length")]
            public int Length { get; set; }

            /// <summary>
            /// The type text is the enum member name in lower case, for example
            /// RalretraSimpleType.UInt16 becomes "uint16".
            /// </summary>
            public static SimpleType FromArgument(RalretraArgument arg) => new SimpleType
            {
                Name = arg.Name,
                Type = arg.Type.SimpleType.ToString().ToLower(),
                Length = arg.Length
            };
        }
    }
}
