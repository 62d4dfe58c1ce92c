/*
 * Describes one node of the device: its name, type, board type, serial number, production date and
 * software versions. The serial number and date are nullable, so an absent key can be told apart
 * from a zero value.
 */
using System;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DeviceInformation
{
    public class NodeInfo
    {
        [JsonProperty("nodeName")]
        public string NodeName { get; set; }
        
        [JsonProperty("nodeType")]
        public int NodeType { get; set; }
        
        [JsonProperty("boardType")]
        public string BoardType { get; set; }
        
        [JsonProperty("serialNumber")]
        public ulong? SerialNumber { get; set; }
        
        /// <summary>
        /// Newtonsoft parses this from a JSON date string. A missing key or a JSON null leaves it
        /// null.
        /// </summary>
        [JsonProperty("productionDate")]
        public DateTime? ProductionDate { get; set; }
        
        [JsonProperty("bootSwType")]
        public string BootSwType { get; set; }

        [JsonProperty("swVersion")]
        public string SwVersion { get; set; }
    }
}
