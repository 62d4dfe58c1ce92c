/*
 * Maps whether a mower house is installed, with the charging station range as a plain integer.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    public class ChargingStationSettings
    {
        [JsonProperty("mowerHouseInstalled")]
        public bool MowerHouseInstalled { get; set; }
        
        [JsonProperty("chargingStationRange")]
        public int ChargingStationRange { get; set; }
    }
}
