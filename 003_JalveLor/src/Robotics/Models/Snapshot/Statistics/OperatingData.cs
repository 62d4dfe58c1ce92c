/*
 * Gathers the statistics of a snapshot: public mower messages, search times, device operating
 * data, statistic counters and battery history.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;

namespace JalveLor.Robotics.Models.Snapshot.Statistics
{
    public class OperatingData
    {
        [JsonProperty("mowerPublic")]
        public IList<MowerPublic> MowerPublic { get; set; }

        [JsonProperty("searchTimes")]
        public IList<SearchTime> SearchTimes { get; set; }

        /// <summary>
        /// The key "operatingData" repeats this class's own name, so the payload nests an
        /// "operatingData" object inside the object this class reads.
        /// </summary>
        [JsonProperty("operatingData")]
        public DeviceOperatingData DeviceOperatingData { get; set; }
        
        [JsonProperty("mowerStatisticCounters")]
        public MowerStatisticCounters MowerStatisticCounters { get; set; }

        [JsonProperty("batteryHistory")]
        public IList<BatteryHistory> BatteryHistory { get; set; }
    }
}
