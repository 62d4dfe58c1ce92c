using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ProductionPackets
{
    /// <summary>
    /// Body of a publish request: the version the packet is published as.
    /// </summary>
    public class ProductionPacketPublishInfo
    {
        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
