/*
 * Wraps the "data" object that identifies a service level's sales order.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceLevelSalesorder
    {
        [JsonProperty("data")]
        public ServiceLevelSalesorderData Data { get; set; }
    }
}
