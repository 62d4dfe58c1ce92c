using System.Text.Json;
using System.Text.Json.Serialization;
using Robotics.DemoMower.Reflection;

namespace Robotics.DemoMower.Models;

/// <summary>
/// What the simulated mower is: its nodes and the state its managers answer from. Properties marked
/// with <see cref="MowerCommandAttribute"/> answer that command on the main node.
/// </summary>
public class MowerModel
{
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public string UniqueName { get; set; } = string.Empty;

    public List<NodeModel> Nodes { get; set; } = new();

    public FotaModel Fota { get; set; } = new();

    public FileSystemModel FileSystem { get; set; } = new();

    public FirmwareModel Firmware { get; set; } = new();

    public SystemModel System { get; set; } = new();

    /// <summary>
    /// The operator PIN that Authentication.EnterOperatorPin is checked against; no command returns it.
    /// </summary>
    public ushort Pin { get; set; }

    /// <summary>
    /// The security code the mower keeps in memory (12 characters), given out in place of the PIN.
    /// </summary>
    [MowerCommand("SecurityCodes", "GetCodeInMemory", "securityCode")]
    public string SecurityCode { get; set; } = string.Empty;

    public Dictionary<NodeName, CollisionSensorModel> CollisionSensors { get; set; } = new();

    public BatteryModel Battery { get; set; } = new();

    /// <summary>
    /// The software package version is the main node's RALRETRA version, so it changes when a
    /// firmware update replaces the node.
    /// </summary>
    [JsonIgnore]
    [MowerCommand("System", "GetSwPackageVersionString", "swPackageVersion")]
    public string SwPackageVersion => GetDefaultRalretraVersion();

    public static MowerModel Parse(Stream stream)
    {
        return JsonSerializer.Deserialize<MowerModel>(stream, SerializerOptions)
               ?? throw new JsonException("The mower model JSON was null");
    }

    public static MowerModel Parse(string json)
    {
        return JsonSerializer.Deserialize<MowerModel>(json, SerializerOptions)
               ?? throw new JsonException("The mower model JSON was null");
    }

    /// <summary>
    /// The RALRETRA version of the main node, else of the first node; empty without nodes.
    /// </summary>
    public string GetDefaultRalretraVersion()
    {
        var node = Nodes.FirstOrDefault(n => n.StaticName == NodeName.Main) ?? Nodes.FirstOrDefault();
        return node?.RalretraVersion ?? string.Empty;
    }

    /// <summary>
    /// Puts the new node in the old one's place; links to the old node lapse.
    /// </summary>
    public void ReplaceNode(NodeModel oldNode, NodeModel newNode)
    {
        var index = Nodes.IndexOf(oldNode);
        if (index < 0)
        {
            throw new ArgumentException($"Node {oldNode.ToShortString()} is not part of the model", nameof(oldNode));
        }

        Nodes[index] = newNode;
    }
}

public class FotaModel
{
    public bool Enabled { get; set; }
    public bool Available { get; set; }
    public string? HostName { get; set; }
    public ushort Port { get; set; }
    public FotaState State { get; set; }
}

public class FileSystemModel
{
    public bool Available { get; set; }

    /// <summary>
    /// Folder on this computer that stands for the mower's file system root.
    /// </summary>
    public string? Path { get; set; }
}

public class FirmwareModel
{
    /// <summary>
    /// Set when an installer has been extracted, cleared by a normal restart.
    /// </summary>
    public bool NewSwInstalled { get; set; }
}

public class SystemModel
{
    [MowerCommand("System", "GetSerialNumber", "serialNumber")]
    [MowerCommand("HwInfo", "GetSerialNumber", "serialNumber")]
    [MowerCommand("DeviceInformation", "GetDeviceIdentification", "mowerSerialNo")]
    public uint SerialNumber { get; set; }

    [MowerCommand("System", "GetModel", "deviceType")]
    [MowerCommand("DeviceInformation", "GetMowerInformation", "mowerDeviceType")]
    public byte DeviceType { get; set; }

    [MowerCommand("System", "GetModel", "deviceVariant")]
    [MowerCommand("DeviceInformation", "GetMowerInformation", "mowerVariantType")]
    public byte DeviceVariant { get; set; }
}

public class BatteryModel
{
    [MowerCommand("Battery", "GetBatteryLevel", "batteryLevel")]
    public byte BatteryLevel { get; set; }
    public int Life { get; set; }
    public int Current { get; set; }
    public int Temperature { get; set; }
    public int Voltage { get; set; }
}
