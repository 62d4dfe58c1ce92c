/*
 * Holds battery history and device operating totals as int fields, serialized through Newtonsoft
 * JsonProperty names. Most properties also carry a G3ResponseValueKey, and the operating data adds
 * a G4ResponseValueKey where a camelCase or differently named key exists.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Statistics
{
    /// <summary>
    /// Each of the four fields uses one lowercase key for both the JSON name and the G3 key.
    /// </summary>
    public class BatteryHistory
    {
        [JsonProperty("datetimemeasurement")]
        [G3ResponseValueKey("datetimemeasurement", false)]
        public int DateTimeMeasurement { get; set; }

        [JsonProperty("chargingnumber")]
        [G3ResponseValueKey("chargingnumber", false)]
        public int ChargingNumber { get; set; }

        [JsonProperty("capacitybatterya")]
        [G3ResponseValueKey("capacitybatterya", false)]
        public int CapacityBatteryA { get; set; }

        [JsonProperty("capacitybatteryb")]
        [G3ResponseValueKey("capacitybatteryb", false)]
        public int CapacityBatteryB { get; set; }
    }

    /// <summary>
    /// The JSON names follow the lowercase G3 keys. The G4 keys are separate strings, so a change
    /// to one set does not affect the other.
    /// </summary>
    public class DeviceOperatingData
    {
        [JsonProperty("totalrunningtime")]
        [G3ResponseValueKey("totalrunningtime", false)]
        [G4ResponseValueKey("totalRunningTime", false)]
        public int TotalRunningTime { get; set; }

        [JsonProperty("totalcuttingtime")]
        [G3ResponseValueKey("totalcuttingtime", false)]
        [G4ResponseValueKey("totalCuttingTime", false)]
        public int TotalCuttingTime { get; set; }

        [JsonProperty("totalsearchingtime")]
        [G3ResponseValueKey("totalsearchingtime", false)]
        [G4ResponseValueKey("totalSearchingTime", false)]
        public int TotalSearchingTime { get; set; }

        [JsonProperty("totalchargingtime")]
        [G3ResponseValueKey("totalchargingtime", false)]
        [G4ResponseValueKey("totalChargingTime", false)]
        public int TotalChargingTime { get; set; }

        /// <summary>
        /// This is the only G4 key here that is not a camelCased copy of the G3 key, so both
        /// strings must be kept as they are.
        /// </summary>
        [JsonProperty("completecharges")]
        [G3ResponseValueKey("completecharges", false)]
        [G4ResponseValueKey("numberOfChargingCycles", false)]
        public int CompleteCharges { get; set; }

        /// <summary>
        /// The last two properties have no G4ResponseValueKey, unlike the five above.
        /// </summary>
        [JsonProperty("datetimeofmowerproduction")]
        [G3ResponseValueKey("datetimeofmowerproduction", false)]
        public int DateTimeOfMowerProduction { get; set; }

        [JsonProperty("totalnumberoffatalerrors")]
        [G3ResponseValueKey("totalnumberoffatalerrors", false)]
        public int TotalNumberOfFatalErrors { get; set; }
    }
}
