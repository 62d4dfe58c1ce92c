using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    /// <summary>
    /// One entry per loop wire. Min and max distance bound the band treated as inside the corridor.
    /// </summary>
    public class Corridor
    {
        /// <summary>
        /// Gets wire number: 1-10 (Only wires used in the actual corridor will react to scan of guide information)
        /// </summary>
        [JsonProperty("loopWire")]
        public int LoopWire { get; set; }
        
        /// <summary>
        /// Gets minimum allowed distance to wire for indication of outside/inside corridor
        /// </summary>
        [JsonProperty("minDistToWire")]
        public int MinDistToWire { get; set; }
        
        /// <summary>
        /// Gets maximum allowed distance to wire for indication of outside/inside corridor
        /// </summary>
        [JsonProperty("maxDistToWire")]
        public int MaxDistToWire { get; set; }
        
        /// <summary>
        /// Gets boundary corridor wire (0: wire is not used in actual corridor, 1: Wire is used in the actual corridor)
        /// </summary>
        [JsonProperty("wireInGuideCorridor")]
        public int WireInGuideCorridor { get; set; }
        
        /// <summary>
        /// Gets automatic corridor distance settings (0: off, 1: one time corridor setting is done and then turned off, 2: corridor setting for each new wire installation.)
        /// </summary>
        [JsonProperty("autoDistanceEnable")]
        public int AutoDistanceEnable { get; set; }
    }
}
