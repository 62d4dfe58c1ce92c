/*
 * Binds one accessory reference from error-code JSON as three integers: deviceGroup, type and
 * variant.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.ErrorCodes
{
    public class AccessoryLink
    {
        [JsonProperty("deviceGroup")]
        public int DeviceGroup { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("variant")]
        public int Variant { get; set; }
    }
}
