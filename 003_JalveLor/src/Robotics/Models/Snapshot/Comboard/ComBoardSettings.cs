using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Comboard
{
    /// <summary>
    /// The interface mask combines bits. Example: 0x03 means both Wifi and Loralink are disabled.
    /// </summary>
    public class ComBoardSettings
    {
        /// <summary>
        /// Gets the Communication board power mode (0: Normal mode, always on, 1: sleepmode standby)
        /// </summary>
        [JsonProperty("comBoardPowerMode")]
        public int ComBoardPowerMode { get; set; }
        
        /// <summary>
        /// Gets disabled communication interfaces (0x00: ALL interfaces enabled, 0x01: Wifi disabled, 0x02: Loralink disabled, 0x04: 4G disabled)
        /// </summary>
        [JsonProperty("disabledComInterface")]
        [G3ResponseValueKey("disabledComInterface", false)]
        public int DisabledComboardInterface { get; set; }
    }
}
