using System.Text.Json.Serialization;

namespace Robotics.DemoMower.Models;

/// <summary>
/// One board of the mower: its node type and name as discovery reports them, the RALRETRA version it
/// answers with, and its board type. A static name left Unknown is taken from the node name when the
/// name is one of <see cref="NodeName"/>.
/// </summary>
public class NodeModel
{
    [JsonConstructor]
    public NodeModel(int type, string name, string ralretraVersion, NodeName staticName = NodeName.Unknown, byte? staticId = null, RoboticsVersion? boardType = null)
    {
        Type = type;
        Name = name;
        RalretraVersion = ralretraVersion;
        StaticName = staticName != NodeName.Unknown || !Enum.TryParse<NodeName>(name, out var parsedName) ? staticName : parsedName;
        StaticId = staticId;
        BoardType = boardType;
    }

    public int Type { get; }
    public string Name { get; }
    public string RalretraVersion { get; }
    public NodeName StaticName { get; }
    public byte? StaticId { get; }
    public RoboticsVersion? BoardType { get; }

    /// <summary>
    /// The same node running another RALRETRA version, as after a firmware update.
    /// </summary>
    public NodeModel WithRalretraVersion(string ralretraVersion) => new(Type, Name, ralretraVersion, StaticName, StaticId, BoardType);

    public string ToShortString() => $"{Type}:{Name}";

    public override string ToString() => $"{ToShortString()} ({RalretraVersion}, board {BoardType})";
}
