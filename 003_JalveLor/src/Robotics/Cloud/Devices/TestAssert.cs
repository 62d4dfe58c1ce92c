/*
 * Describes one assertion of a test case as it appears in JSON, with its pass state, module,
 * operation, duration and values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace JalveLor.Robotics.Cloud.Devices
{
    /// <summary>
    /// Opt-in serialization: only properties marked with JsonProperty are read or written.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TestAssert 
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("passed")]
        public bool Passed { get; set; }

        [JsonProperty("module")]
        public string Module { get; set; }

        [JsonProperty("operation")]
        public string Operation { get; set; }

        /// <summary>
        /// Actual, Expected, Max and Min are JTokens, so each can hold any JSON value, such as a
        /// number, a string or an object.
        /// </summary>
        [JsonProperty("actual")]
        public JToken Actual { get; set; }

        [JsonProperty("expected")]
        public JToken Expected { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }

        [JsonProperty("max")]
        public JToken Max { get; set; }

        [JsonProperty("min")]
        public JToken Min { get; set; }
    }
}
