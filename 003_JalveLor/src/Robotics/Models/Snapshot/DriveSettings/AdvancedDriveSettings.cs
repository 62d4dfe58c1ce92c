/*
 * Holds the single drive-past-wire value from the "drivePastWire" key.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DriveSettings
{
    public class AdvancedDriveSettings
    {
        [JsonProperty("drivePastWire")]
        public int DrivePastWire { get; set; }
    }
}
