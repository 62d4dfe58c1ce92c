using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ProductionPackets
{
    /// <summary>
    /// A production packet: the test bundles a factory runs for one kind of packet.
    /// </summary>
    public class ProductionPacket
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("factory")]
        public Factory Factory { get; set; }

        [JsonProperty("packetType")]
        public PacketType PacketType { get; set; }

        [JsonProperty("testBundles")]
        public List<TestBundle> TestBundles { get; set; }
    }
}
