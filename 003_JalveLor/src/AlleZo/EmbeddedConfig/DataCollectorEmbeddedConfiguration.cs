/*
 * Marks an embedded configuration as data-collector output with a constant fileType value of
 * "GenericDataCollector". The copying constructor takes over Nodes, Version, the device fields,
 * LogResponses, SerialNumber and Revision from an existing configuration; anything else keeps its
 * default.
 */
using System;
using Newtonsoft.Json;

namespace JalveLor.AlleZo.EmbeddedConfig;

public class DataCollectorEmbeddedConfiguration : EmbeddedConfiguration
{
    [JsonProperty("fileType")]
    public static string FileType { get => "GenericDataCollector"; }

    public DataCollectorEmbeddedConfiguration() { }

    public DataCollectorEmbeddedConfiguration(EmbeddedConfiguration embeddedConfiguration)
    {
        Nodes = embeddedConfiguration.Nodes;
        Version = embeddedConfiguration.Version;
        DeviceVariant = embeddedConfiguration.DeviceVariant;
        DeviceGroup = embeddedConfiguration.DeviceGroup;
        DeviceType = embeddedConfiguration.DeviceType;
        LogResponses = embeddedConfiguration.LogResponses;
        SerialNumber = embeddedConfiguration.SerialNumber;
        Revision = embeddedConfiguration.Revision;
    }
}
