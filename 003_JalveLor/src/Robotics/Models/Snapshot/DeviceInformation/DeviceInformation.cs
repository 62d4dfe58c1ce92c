/*
 * Gathers the device identity, mower information, software bundle version and per-node entries
 * into one object.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DeviceInformation
{
    public class DeviceInformation
    {
        [JsonProperty("deviceIdentification")]
        public DeviceIdentification DeviceIdentification { get; set; }
        
        [JsonProperty("mowerInformation")]
        public MowerInformation MowerInformation { get; set; }
        
        [JsonProperty("swBundleVersionString")]
        public SoftwareBundleVersionString SoftwareBundleVersionString { get; set; }
        
        /// <summary>
        /// Stays null when the "nodeInfo" key is absent.
        /// </summary>
        [JsonProperty("nodeInfo")]
        public List<NodeInfo> NodeInfo { get; set; }
    }
}
