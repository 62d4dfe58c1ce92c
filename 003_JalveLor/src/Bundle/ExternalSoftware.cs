/*
 * Pairs a type string and a branch string, read from the capitalized Type and Branch keys.
 */
using Newtonsoft.Json;

namespace JalveLor.Bundle
{
    public class ExternalSoftware
    {
        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Branch")]
        public string Branch { get; set; }
    }
}
