using Newtonsoft.Json;

namespace JalveLor.Robotics.Cloud.Configuration;

/// <summary>
/// Device Configuration adapter for a Data Collector Configuration.
///
/// This class can also represent a Device Configuration as they share most fields, some optional
/// </summary>
public class DataCollectorDeviceConfiguration : DeviceConfiguration
{
    public DataCollectorDeviceConfiguration()
    {
    }

    /// <summary>
    /// Shallow copy: Nodes and DeviceMap share the same instances as the source.
    /// </summary>
    public DataCollectorDeviceConfiguration(DeviceConfiguration deviceConfiguration)
    {
        Nodes = deviceConfiguration.Nodes;
        Id = deviceConfiguration.Id;
        Type = deviceConfiguration.Type;
        Version = deviceConfiguration.Version;
        ArticleNumber = deviceConfiguration.ArticleNumber;
        DeviceGroup = deviceConfiguration.DeviceGroup;
        DeviceType = deviceConfiguration.DeviceType;
        DeviceVariant = deviceConfiguration.DeviceVariant;
        DeviceMap = deviceConfiguration.DeviceMap;
        Revision = deviceConfiguration.Revision;
    }

    //Differs from DeviceConfiguration
    [JsonProperty("fileType")] public static string FileType => "GenericDataCollector";
}
