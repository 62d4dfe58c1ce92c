/*
 * Holds the single ultrasonic enable value as an int under "ultrasonicEnable".
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Ultrasonic
{
    public class UltrasonicSettings
    {
        [JsonProperty("ultrasonicEnable")]
        public int UltrasonicEnable { get; set; }
    }
}
