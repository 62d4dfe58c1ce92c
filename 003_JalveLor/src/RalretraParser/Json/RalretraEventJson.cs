/*
 * Holds one entry of a definition's events array. Its protocol list is read into a dictionary by
 * the same converter as a method's, so events and methods expose their protocol keys the same way.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser.Json
{
    /// <summary>
    /// An event of a definition file; its params become the element's out-parameters.
    /// </summary>
    public class RalretraEventJson
    {
        [JsonPropertyName("family")]
        public string Family { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// Null when absent, so a missing timeout can be told apart from 0.
        /// </summary>
        [JsonPropertyName("timeout")]
        public int? Timeout { get; set; }

        [JsonPropertyName("params")]
        public ParameterJson[] Params { get; set; }

        [JsonPropertyName("protocol")]
        [JsonConverter(typeof(KeyValueListDictionaryConverter))]
        public Dictionary<string, string> Protocol { get; set; }

        [JsonPropertyName("tags")]
        public string[] Tags { get; set; }
    }
}
