/*
 * Maps the device identification part of a snapshot. A device-management payload sends the serial
 * number and variant under other keys, and two private write-only properties copy those into the
 * public ones. They have no getter, so Newtonsoft reads them but never writes them back out.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DeviceInformation
{
    public class DeviceIdentification
    {
        [JsonProperty("deviceTypeGroup")]
        [UseDescriptiveValue]
        public int DeviceTypeGroup { get; set; }
        
        [JsonProperty("mowerDeviceType")]
        [UseDescriptiveValue]
        public int MowerDeviceType { get; set; }
        
        [JsonProperty("mowerSerialNo")]
        [G3ResponseValueKey("mowerSerialNo", false)]
        public int MowerSerialNumber { get; set; }
        
        [JsonProperty("mowerVariantType")]
        [UseDescriptiveValue]
        public int MowerVariantType { get; set; }
        
        /// <summary>
        /// If a payload has both "mowerSerialNo" and "serialnumber", the key read later in the JSON
        /// wins.
        /// </summary>
        [JsonProperty("serialnumber")]
        private int DeviceManagementSerialNumber { set => MowerSerialNumber = value; }
        
        [JsonProperty("mowerdevicevariant")]
        private int DeviceManagementDeviceVariant { set => MowerVariantType = value; }
    }
}
