/*
 * Deserializes the "data" array of a service level response into ServiceLevel objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceLevelResponse
    {
        [JsonProperty("data")]
        public List<ServiceLevel> Data { get; set; }
    }
}
