/*
 * Holds the type and id strings that name a sales order in service level JSON.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceLevelSalesorderData
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
