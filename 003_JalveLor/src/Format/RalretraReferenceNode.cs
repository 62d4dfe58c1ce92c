namespace JalveLor.Format;

/// <summary>
/// One entry of the node list, keyed by its index in RalretraReferenceData.Nodes.
/// </summary>
public class RalretraReferenceNode
{
    public int Type { get; init; }
    public string? Name { get; init; }
    public string? RalretraVersion { get; init; }
}
