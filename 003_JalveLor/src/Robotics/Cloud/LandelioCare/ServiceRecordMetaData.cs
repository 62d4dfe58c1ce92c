/*
 * One service record metadata entry. Value is typed object, so a number or a string serializes as
 * its own JSON type.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceRecordMetaData
    {
        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }
    }
}
