/*
 * Describes one test case in JSON: its identity, result, duration, pass state, description lines
 * and list of asserts.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.Devices
{
    [JsonObject(MemberSerialization.OptIn)]
    public class TestCase 
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("description")]
        public List<string> Description { get; set; }

        [JsonProperty("duration")]
        public int Duration { get; set; }

        [JsonProperty("passed")]
        public bool Passed { get; set; }

        /// <summary>
        /// Holds the TestAssert entries; stays null when the JSON has no asserts key.
        /// </summary>
        [JsonProperty("asserts")]
        public List<TestAssert> Asserts { get; set; }
    }
}
