/*
 * Workshop reference in a service record: name, id type and id, all as strings.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceRecordWorkshop
    {
        [JsonProperty("workshopName")]
        public string WorkshopName { get; set; }
        [JsonProperty("idType")]
        public string IdType { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }

    }
}
