/*
 * Json.NET shape of a product-specific error entry: its code, HMI text, severity, the model
 * numbers it applies to and linked accessories.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using JalveLor.Robotics.Cloud.ErrorCodes;

namespace JalveLor.Robotics.Cloud
{
    public class ProductSpecific
    {
        [JsonProperty(propertyName: "code")]
        public int Code { get; set; }

        [JsonProperty(propertyName: "hmi")]
        public string Hmi { get; set; }

        /// <summary>
        /// Severity is written as its enum name rather than a number.
        /// </summary>
        [JsonProperty(propertyName: "severity")]
        [JsonConverter(converterType: typeof(StringEnumConverter))]
        public SeverityType Severity { get; set; }

        [JsonProperty(propertyName: "models")]
        public List<int> Models { get; set; }

        [JsonProperty(propertyName: "accessories")]
        public List<AccessoryLink> Accessories { get; set; }
    }
}
