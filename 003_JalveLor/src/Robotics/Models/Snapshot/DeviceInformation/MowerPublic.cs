using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DeviceInformation
{
    /// <summary>
    /// One event message. G3 and G4 payloads use different keys for time and code.
    /// </summary>
    public class MowerPublic
    {
        /*
         * When the message was sent, in number of seconds since 1 January 1970 (Unix epoch)
         */
        [JsonProperty("datetimeevent")]
        [G3ResponseValueKey("datetimeevent", false)]
        [G4ResponseValueKey("time", false)]
        public uint DatetimeEvent { get; set; }

        /// <summary>
        /// The alarm error, warning, or info code
        /// </summary>
        [JsonProperty("messagecode")]
        [G3ResponseValueKey("messagecode", false)]
        [G4ResponseValueKey("code", false)]
        public int MessageCode { get; set; }

        /// <summary>
        /// How severe is the message
        ///
        /// HP500			Error=1, Warning=2, Information=3
        /// </summary>
        [JsonProperty("severity")]
        public int Severity { get; set; }

        /// <summary>
        /// HP500			Sensor value
        /// </summary>
        [JsonProperty("pitchangle")]
        [G3ResponseValueKey("pitchangle", false)]
        public int PitchAngle { get; set; }

        /// <summary>
        /// HP500			Sensor value
        /// </summary>
        [JsonProperty("rollangle")]
        [G3ResponseValueKey("rollangle", false)]
        public int RollAngle { get; set; }

        /// <summary>
        /// HP500			Additional content for the <see cref="MessageCode"/>
        /// </summary>
        [JsonProperty("substate")]
        [G3ResponseValueKey("substate", false)]
        public int SubState { get; set; }

        /// <summary>
        /// Mower position on X (G4+ only)
        /// </summary>
        [JsonProperty("mapxpos")]
        [G3ResponseValueKey("mapxpos", false)]
        public int MapXPos { get; set; }
        
        /// <summary>
        /// Mower position on Y (G4+ only)
        /// </summary>
        [JsonProperty("mapypos")]
        [G3ResponseValueKey("mapypos", false)]
        public int MapYPos { get; set; }
    }
}
