/*
 * Maps the subarea settings: the subarea id, garden shape, the local Int cut level, enable flag
 * and time, the predefined Int level and the maximum configured wheel speed.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    public class SubareaSettings
    {
        /// <summary>
        /// Only the subarea id carries a G3ResponseValueKey here; the other values are mapped
        /// through JSON only.
        /// </summary>
        [JsonProperty("subareaId")]
        [G3ResponseValueKey("subareaId", false)]
        public int SubAreaId { get; set; }
        
        [JsonProperty("gardenShape")]
        public int GardenShape { get; set; }
        
        [JsonProperty("localIntCutLevel")]
        public int LocalIntCutLevel { get; set; }
        
        [JsonProperty("cutCurrentIntTime")]
        public int CutCurrentIntTime { get; set; }
        
        [JsonProperty("maxConfigWheelSpeed")]
        public int MaxConfigWheelSpeed { get; set; }
        
        [JsonProperty("localIntCutEnable")]
        public int LocalIntCutEnable { get; set; }
        
        [JsonProperty("predefinedIntLevel")]
        public int PredefinedIntLevel { get; set; }
    }
}
