/*
 * Deserializes the "data" array of a service record response into ServiceRecordData items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceRecordResponse
    {
        [JsonProperty("data")]
        public List<ServiceRecordData> Data { get; set; }
    }
}
