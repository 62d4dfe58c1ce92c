/*
 * Plain Json.NET data classes for catalog entries: network node roles used by DeviceModel's node
 * lists, mower error codes with message and description, host messages, name-to-category lookups
 * and feature configurations identified by group, type and variant. None holds logic; each
 * property is bound to the JSON key named in its attribute.
 */
using Newtonsoft.Json;


namespace JalveLor.Robotics.Cloud
{
    public class NodeInfo
    {
        [JsonProperty(propertyName: "name")]
        public string Name { get; set; }

        [JsonProperty(propertyName: "nodeType")]
        public int NodeType { get; set; }
    }

    public class MowerErrorCode
    {
        [JsonProperty(propertyName: "code")]
        public int Code { get; set; }

        [JsonProperty(propertyName: "message")]
        public string Message { get; set; }

        [JsonProperty(propertyName: "description")]
        public string Description { get; set; }

        /// <summary>
        /// With DefaultValueHandling.Ignore a null key is left out when serializing, so output
        /// carries languageKey only when one is set.
        /// </summary>
        [JsonProperty(propertyName: "languageKey", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string LanguageKey { get; set; }
    }

    public class HostMessage
    {
        [JsonProperty(propertyName: "code")]
        public int Code { get; set; }

        [JsonProperty(propertyName: "message")]
        public string Message { get; set; }
    }

    public class CategoryLookup
    {
        [JsonProperty(propertyName: "name")]
        public string Name { get; set; }

        [JsonProperty(propertyName: "category")]
        public string Category { get; set; }
    }

    public class FeatureConfigurations
    {
        [JsonProperty(propertyName: "name")]
        public string Name { get; set; }

        [JsonProperty(propertyName: "description")]
        public string Description { get; set; }

        /// <summary>
        /// Group, Type and Variant are bytes, so a JSON number outside 0 to 255 cannot be converted
        /// and makes deserialization fail.
        /// </summary>
        [JsonProperty(propertyName: "group")]
        public byte Group { get; set; }

        [JsonProperty(propertyName: "type")]
        public byte Type { get; set; }

        [JsonProperty(propertyName: "variant")]
        public byte Variant { get; set; }
    }
}
