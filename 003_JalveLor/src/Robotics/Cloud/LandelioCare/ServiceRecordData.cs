/*
 * Pairs a service record's attributes with its type string, under the JSON keys "attributes" and
 * "type".
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceRecordData
    {
        [JsonProperty("attributes")]
        public ServiceRecordAttributes Attributes { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
