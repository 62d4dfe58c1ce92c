using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.GPS
{
    /// <summary>
    /// The suffixes _m and _s in the keys give the units: radius in metres, time in seconds.
    /// </summary>
    public class GeofenceSensitivity
    {
        /// <summary>
        /// Gets value (0: Off(only centralpoint -> radius check), 1: Sensitivity High, 2: Sensitivity normal (Recommended), 3: Maximum protection (Sensitivity low)
        /// </summary>
        [JsonProperty("geofenceSensitivity")]
        [G3ResponseValueKey("geofenceSensitivity", false)]
        public int GeofenceSensitivityLevel { get; set; }

        /// <summary>
        /// Gets Zone/area distance from the centrum of geofence
        /// </summary>
        [JsonProperty("protectionAreaRadius_m")]
        [G3ResponseValueKey("protectionAreaRadius_m", false)]
        public int ProtectionAreaRadiusM { get; set; }
        
        /// <summary>
        /// Gets Time before alarm is raised when outside geofence.
        /// </summary>
        [JsonProperty("timeOutsideGeofence_s")]
        [G3ResponseValueKey("timeOutsideGeofence_s", false)]
        public int TimeOutsideGeofenceS { get; set; }
    }
}
