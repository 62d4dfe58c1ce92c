using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DeviceInformation
{
    /// <summary>
    /// Parts are joined by underscores in the fixed order shown below.
    /// </summary>
    public class SoftwareBundleVersionString
    {
        /// <summary>
        /// Gets string concatenating the software attributes that are in the nodeInfo with an underscore.
        /// swBundleType_swBundleGroup_swBundleMajorVersion_swBundleMinorVersion_swBundlePatchVersion_swBundleBuildNumber
        /// </summary>
        [JsonProperty("versionString")]
        public string VersionString { get; set; }
    }
}
