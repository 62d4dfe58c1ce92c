using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    /// <summary>
    /// Range is in centimetres.
    /// </summary>
    public class ChargingStationRange
    {
        /// <summary>
        /// Gets distance to guide the mower into the charging station [cm]
        /// </summary>
        [JsonProperty("range")]
        public int Range { get; set; }
    }
}
