using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.GPS
{
    /// <summary>
    /// Both coordinates are raw integers, with no unit conversion.
    /// </summary>
    public class FollowGpsPosOut
    {
        /// <summary>
        /// Gets the configurable Start Position, x
        /// </summary>
        [JsonProperty("xPos")]
        public int XPos { get; set; }
        
        /// <summary>
        /// Gets the configurable Start Position, y
        /// </summary>
        [JsonProperty("yPos")]
        public int YPos { get; set; }
    }
}
