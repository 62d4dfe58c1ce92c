using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    /// <summary>
    /// Height values share one scale (1-9), so target, initial and current heights can be compared
    /// directly.
    /// </summary>
    public class CuttingHeight
    {
        /// <summary>
        /// Gets the targeted cutting height (1-9)
        /// </summary>
        [JsonProperty("targetHeight")]
        public int TargetHeight { get; set; }
        
        /// <summary>
        /// Gets the initial wanted cutting height (1-9)
        /// </summary>
        [JsonProperty("initialHeight")]
        public int InitialHeight { get; set; }
        
        /// <summary>
        /// Gets the current cutting height (1-9)
        /// </summary>
        [JsonProperty("currentHeight")]
        public int CurrentHeight { get; set; }
        
        /// <summary>
        /// Gets the cutting height motor current
        /// </summary>
        [JsonProperty("motorCurrent")]
        public int MotorCurrent { get; set; }

        /// <summary>
        /// Gets the status bits for cutting height motor
        /// </summary>
        [JsonProperty("cuttingHeightStatus")]
        public int CuttingHeightStatus { get; set; }

        /// <summary>
        /// Gets the defect bits for cutting height motor
        /// </summary>
        [JsonProperty("cuttingHeightFault")]
        public int CuttingHeightFault { get; set; }
        
        /// <summary>
        /// Gets calculated time to target cutting height [ms]
        /// </summary>
        [JsonProperty("timeToTargetHeight")]
        public int TimeToTargetHeight { get; set; }
    }
}
