/*
 * Maps a service level's "relationships" JSON object to its sales order.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceLevelRelationships
    {
        [JsonProperty("salesorder")]
        public ServiceLevelSalesorder Salesorder { get; set; }
    }
}
