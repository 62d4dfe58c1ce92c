/*
 * Holds one entry of a definition's methods array as System.Text.Json reads it. The protocol list
 * becomes a dictionary through KeyValueListDictionaryConverter, so {"key": "msgType", "value":
 * "96"} ends up as Protocol["msgType"] == "96".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// A method (request/response pair) of a definition file.
    /// </summary>
    public class RalretraElementJson
    {
        [JsonPropertyName("family")]
        public string Family { get; set; }

        [JsonPropertyName("command")]
        public string Command { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Nullable so that an absent value stays null instead of reading as 0.
        /// </summary>
        [JsonPropertyName("maxResponseTime")]
        public int? MaxResponseTime { get; set; }

        [JsonPropertyName("timeout")]
        public int? Timeout { get; set; }

        /// <summary>
        /// Null when the key is absent, as in a method without parameters that omits the array.
        /// </summary>
        [JsonPropertyName("inParams")]
        public ParameterJson[] InParams { get; set; }

        [JsonPropertyName("outParams")]
        public ParameterJson[] OutParams { get; set; }

        [JsonPropertyName("loginLevels")]
        public string[] LoginLevels { get; set; }

        [JsonPropertyName("protocol")]
        [JsonConverter(typeof(KeyValueListDictionaryConverter))]
        public Dictionary<string, string> Protocol { get; set; }

        [JsonPropertyName("tags")]
        public string[] Tags { get; set; }
    }
}
