/*
 * Builds a NodeDescriptor from a node's type, name, link and traceback id.
 */
namespace JalveLor.Linking;

internal static class NodeExtensions
{
    internal static NodeDescriptor GetNodeDescriptor(this INode node)
    {
        return new NodeDescriptor(node.Type, node.Name, node.Link, node.TracebackId);
    }
}
