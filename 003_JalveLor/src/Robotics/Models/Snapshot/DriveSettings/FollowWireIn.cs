using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    /// <summary>
    /// One entry per wire; the delay is in seconds and applies only when the enable flag is 1.
    /// </summary>
    public class FollowWireIn
    {
        /// <summary>
        /// Gets definition of autostart functionality for specified wire number (1-10)
        /// </summary>
        [JsonProperty("loopWire")]
        public int LoopWire { get; set; }
        
        /// <summary>
        /// Gets the delay time in seconds before automatically activating the autostart functionality for the specified wire.
        /// </summary>
        [JsonProperty("delayTime")]
        public int DelayTime { get; set; }
        
        /// <summary>
        /// Gets follow wire in functionality for specific wire (0: Autostart disabled, 1: Autostart enabled)
        /// </summary>
        [JsonProperty("followWireInEnable")]
        public int FollowWireInEnable { get; set; }
    }
}
