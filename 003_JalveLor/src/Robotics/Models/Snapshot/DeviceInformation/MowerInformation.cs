/*
 * Maps the flat mower information record. It holds the device type, group and variant, the
 * application, boot and sub-device software types, versions and build numbers, the mower serial
 * and production time, and the main board type, revision, production time and PCBA serial. Its
 * type and serial keys match those in DeviceIdentification.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DeviceInformation
{
    public class MowerInformation
    {
        [JsonProperty("deviceTypeGroup")]
        [UseDescriptiveValue]
        public int DeviceTypeGroup { get; set; }
        
        [JsonProperty("mowerDeviceType")]
        [UseDescriptiveValue]
        public int MowerDeviceType { get; set; }
        
        [JsonProperty("mowerVariantType")]
        [UseDescriptiveValue]
        public int MowerVariantType { get; set; }
        
        [JsonProperty("mowerApplicSwType")]
        public string MowerApplicSwType { get; set; }
        
        [JsonProperty("mowerApplicSwVer")]
        public string MowerApplicSwVer { get; set; }
        
        /// <summary>
        /// An int with no matching key stays 0, so a build number of 0 looks the same as a missing
        /// value.
        /// </summary>
        [JsonProperty("mowerApplicSwBuildNo")]
        public int MowerApplicSwBuildNo { get; set; }
        
        [JsonProperty("mowerBootSwType")]
        public string MowerBootSwType { get; set; }
        
        [JsonProperty("mowerBootSwVer")]
        public string MowerBootSwVer { get; set; }
        
        [JsonProperty("mowerSubDeviceSwType")]
        public string MowerSubDeviceSwType { get; set; }
        
        [JsonProperty("mowerSubDeviceSwVer")]
        public string MowerSubDeviceSwVer { get; set; }
        
        [JsonProperty("mowerSubDeviceSwBuildNo")]
        public int MowerSubDeviceSwBuildNo { get; set; }

        /// <summary>
        /// Uses the same JSON key as DeviceIdentification.MowerSerialNumber, so both classes read
        /// the same field.
        /// </summary>
        [JsonProperty("mowerSerialNo")]
        [G3ResponseValueKey("mowerSerialNo", false)]
        public int MowerSerialNumber { get; set; }
        
        [JsonProperty("mowerProdTime")]
        [UseDescriptiveValue]
        public int MowerProdTime { get; set; }
        
        /// <summary>
        /// Unlike the other UseDescriptiveValue members, this one is a string, not an int.
        /// </summary>
        [JsonProperty("mainBoardType")]
        [UseDescriptiveValue]
        public string MainBoardType { get; set; }
        
        [JsonProperty("mainBoardRev")]
        public int MainBoardRev { get; set; }
        
        [JsonProperty("mainBoardProdTime")]
        [UseDescriptiveValue]
        public int MainBoardProdTime { get; set; }
        
        /// <summary>
        /// This is the main board's own serial, separate from the mower serial above.
        /// </summary>
        [JsonProperty("mainBoardPCBASerialNo")]
        [G3ResponseValueKey("mainBoardPCBASerialNo", false)]
        public int MainBoardPCBASerialNumber { get; set; }
    }
}
