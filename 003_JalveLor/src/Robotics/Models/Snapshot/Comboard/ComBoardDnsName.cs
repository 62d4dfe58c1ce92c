using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Comboard
{
    public class ComBoardDnsName
    {
        /// <summary>
        /// Gets the port
        /// </summary>
        [JsonProperty("port")]
        public int Port { get; set; }
        
        /// <summary>
        /// Gets the DNS name
        /// </summary>
        [JsonProperty("dnsName")]
        public string DnsName { get; set; }
    }
}
