using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    /// <summary>
    /// Angles come in min/max pairs per sector. PropFirstSector sets how often the first sector is
    /// chosen.
    /// </summary>
    public class ExitAngles
    {
        /// <summary>
        /// Gets in which distance [cm], will the mower reverse before choosing a new exit angle.
        /// </summary>
        [JsonProperty("reversingDistance")]
        public int ReversingDistance { get; set; }
        
        /// <summary>
        /// Gets min and max angle for first sector
        /// </summary>
        [JsonProperty("minAngle1")]
        public int MinAngle1 { get; set; }
        
        /// <summary>
        /// Gets min and max angle for first sector
        /// </summary>
        [JsonProperty("maxAngle1")]
        public int MaxAngle1 { get; set; }
        
        /// <summary>
        /// Gets min and max angle for second sector
        /// </summary>
        [JsonProperty("minAngle2")]
        public int MinAngle2 { get; set; }
        
        /// <summary>
        /// Gets min and max angle for second sector
        /// </summary>
        [JsonProperty("maxAngle2")]
        public int MaxAngle2 { get; set; }
        
        /// <summary>
        /// Gets proportion of first sector.
        /// </summary>
        [JsonProperty("propFirstSector")]
        public int PropFirstSector { get; set; }
    }
}
