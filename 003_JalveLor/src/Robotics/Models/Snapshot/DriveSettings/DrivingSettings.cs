/*
 * Brings all driving settings of a snapshot into one object. These cover GPS, ultrasonic, advanced
 * drive, subarea, exit angles, corridors, follow-wire-out and follow-wire-in entries, the
 * follow-GPS start position, charging station and slope settings. Each nested object stays null
 * when its key is missing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Robotics.Models.Snapshot.GPS;
using JalveLor.Robotics.Models.Snapshot.Ultrasonic;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    public class DrivingSettings
    {
        [JsonProperty("gpsSettings")]
        public GpsSettings GpsSettings { get; set; }
        
        [JsonProperty("ultrasonicSettings")]
        public UltrasonicSettings UltrasonicSettings { get; set; }
        
        [JsonProperty("advancedDriveSettings")]
        public AdvancedDriveSettings AdvancedDriveSettings { get; set; }
        
        [JsonProperty("subareaSettings")]
        public SubareaSettings SubAreaSettings { get; set; }
        
        [JsonProperty("exitAngles")]
        public ExitAngles ExitAngles { get; set; }
        
        /// <summary>
        /// Newtonsoft fills IList properties with a List&lt;T&gt;. There is one entry per wire in
        /// the payload, and these lists are not keyed by wire number.
        /// </summary>
        [JsonProperty("corridors")]
        public IList<Corridor> Corridors { get; set; }
        
        [JsonProperty("corridorSettings")]
        public CorridorSettings CorridorSettings { get; set; }
        
        [JsonProperty("followWireOut")]
        public IList<FollowWireOut> FollowWireOut { get; set; }
        
        [JsonProperty("followWireIn")]
        public IList<FollowWireIn> FollowWireIn { get; set; }
        
        /// <summary>
        /// A single start position, not a per-wire list like the follow-wire entries.
        /// </summary>
        [JsonProperty("followGpsPosOut")]
        public FollowGpsPosOut FollowGpsPosOut { get; set; }
        
        /// <summary>
        /// The key "cSRange" maps to an object holding a range in cm. It is separate from the
        /// integer range inside "chargingStationSettings", and both can be present.
        /// </summary>
        [JsonProperty("cSRange")]
        public ChargingStationRange ChargingStationRange { get; set; }
        
        [JsonProperty("chargingStationSettings")]
        public ChargingStationSettings ChargingStationSettings { get; set; }
        
        [JsonProperty("slopeSettings")]
        public SlopeSettings SlopeSettings { get; set; }
    }
}
