/*
 * Top-level body of a service record request, with its content nested under "data".
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceRecordRequest
    {
        [JsonProperty("data")]
        public ServiceRecordData Data { get; set; }
    }
}
