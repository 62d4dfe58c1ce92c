using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    /// <summary>
    /// G4 payloads use the short keys wire, distance and enabled for the same values.
    /// </summary>
    public class FollowWireOut
    {
        /// <summary>
        /// Gets the ID of the start position that will be used for this Follow Wire Out start.
        /// Makes it possible to configure different start positions for different wires (Gets ignored if start position is enabled)
        /// </summary>
        [JsonProperty("startPositionId")]
        public int StartPositionId { get; set; }

        /// <summary>
        /// Gets wire number: 1-10
        /// </summary>
        [JsonProperty("loopWire")]
        [G4ResponseValueKey("wire", false)]
        public int LoopWire { get; set; }
        
        /// <summary>
        /// Gets running distance [cm]
        /// </summary>
        [JsonProperty("runningDistance")]
        [G4ResponseValueKey("distance", false)]
        public int RunningDistance { get; set; }
        
        /// <summary>
        /// Gets Left/right proportion: 50 = equal
        /// </summary>
        [JsonProperty("proportion")]
        public int Proportion { get; set; }
        
        /// <summary>
        /// Gets Starting position in wire determined by a: a) Arc b) Straight part c) overlapping d) Start position e) Bay
        /// </summary>
        [JsonProperty("startPositionEnable")]
        [G4ResponseValueKey("enabled", false)]
        public int StartPositionEnable { get; set; }
    }
}
