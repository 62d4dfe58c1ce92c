/*
 * Gives the JSON shape of a typedef and of its parts: enum entries, bit fields and a range with an
 * optional dictionary and length lookup. The text properties default to empty strings, so an
 * absent key reads as "" and not null. The object and array properties stay null when absent.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// A typedef of a definition file: a base type with optional enums, bits and range.
    /// </summary>
    public class RalretraTypeElementJson
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("type")]
        public string Type { get; set; } = string.Empty;

        [JsonPropertyName("description")]
        public string Description { get; set; } = string.Empty;

        [JsonPropertyName("postfix")]
        public string Postfix { get; set; } = string.Empty;

        /// <summary>
        /// Accepts both 4 and "4"; an absent size reads as 0.
        /// </summary>
        [JsonPropertyName("size")]
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
        public int Size { get; set; }

        [JsonPropertyName("range")]
        public RalretraRangeJson Range { get; set; }

        [JsonPropertyName("bits")]
        public BitElementJson[] Bits { get; set; }

        [JsonPropertyName("enums")]
        public RalretraEnumJson[] Enums { get; set; }

        /// <summary>
        /// Nullable so that an absent flag stays null and can be told apart from an explicit false.
        /// </summary>
        [JsonPropertyName("allowedToCombine")]
        public bool? AllowedToCombine { get; set; }
    }

    /// <summary>
    /// An enum entry; its value is text ("3"), read as the integer type of the enum.
    /// </summary>
    public class RalretraEnumJson
    {
        [JsonPropertyName("key")]
        public string Key { get; set; }

        /// <summary>
        /// Kept as a JsonNode, so a string or a number both deserialize and the conversion to the
        /// enum's integer type happens later.
        /// </summary>
        [JsonPropertyName("value")]
        public JsonNode Value { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; } = string.Empty;
    }

    /// <summary>
    /// Start and stop default to the unassigned values of RalretraRange.
    /// </summary>
    public class RalretraRangeJson
    {
        /// <summary>
        /// Accepts a number or numeric text; without a start key the unassigned default of
        /// RalretraRange stays.
        /// </summary>
        [JsonPropertyName("start")]
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
        public int Start { get; set; } = RalretraRange.InvalidStart;

        /// <summary>
        /// Same as Start: a missing stop keeps RalretraRange.InvalidStop.
        /// </summary>
        [JsonPropertyName("stop")]
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
        public int Stop { get; set; } = RalretraRange.InvalidStop;

        [JsonPropertyName("type")]
        public string Type { get; set; } = string.Empty;

        [JsonPropertyName("get")]
        public string Get { get; set; } = string.Empty;

        [JsonPropertyName("dictionary")]
        public RalretraDictionaryJson Dictionary { get; set; }

        [JsonPropertyName("length")]
        public RalretraLengthJson Length { get; set; }

        [JsonPropertyName("params")]
        public string[] Params { get; set; }
    }

    public class RalretraDictionaryJson
    {
        [JsonPropertyName("key")]
        public string Key { get; set; }

        [JsonPropertyName("value")]
        public string Value { get; set; }

        [JsonPropertyName("get")]
        public string Get { get; set; }
    }

    public class RalretraLengthJson
    {
        [JsonPropertyName("get")]
        public string Get { get; set; }

        /// <summary>
        /// Defaults to an empty array, so a length without params gives an empty list and not null.
        /// </summary>
        [JsonPropertyName("params")]
        public string[] Params { get; set; } = [];
    }
}
