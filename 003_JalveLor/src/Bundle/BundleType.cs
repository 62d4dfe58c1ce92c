/*
 * Read-only type filled by Json.NET from the id, name and description keys; the private setters
 * are assigned only during deserialization.
 */
using Newtonsoft.Json;

namespace JalveLor.Bundle
{
    public class BundleType
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("description")]
        public string Description { get; private set; }
    }
}
