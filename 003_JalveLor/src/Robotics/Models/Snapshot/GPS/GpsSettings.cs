using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.GPS
{
    /// <summary>
    /// Both generations are mapped. Only the field matching the device generation is expected to be
    /// filled; the other keeps its default (0 or false).
    /// </summary>
    public class GpsSettings
    {
        /// <summary>
        /// Gets GPS settings for G3/S-Series
        /// </summary>
        [JsonProperty("GPSNavigationEnable")]
        [G3ResponseValueKey("GPSNavigationEnable", false)]
        public int GpsNavigationEnable { get; set; }

        /// <summary>
        /// Gets GPS settings for G4/X-Series
        /// </summary>
        [JsonProperty("GPSNavigationEnabled")]
        [G4ResponseValueKey("GPSNavigationEnabled", false)]
        public bool GpsNavigationEnabled { get; set; }
    }
}
