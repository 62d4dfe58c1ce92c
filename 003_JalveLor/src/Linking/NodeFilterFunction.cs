/*
 * Wraps a delegate as an INodeConnectFilter: Matches returns the delegate's result and ShouldExit
 * is always false. A null delegate throws ArgumentNullException at construction, including through
 * the explicit cast.
 */
using System;

namespace JalveLor.Linking;

public class NodeFilterFunction : INodeConnectFilter
{
    private readonly Func<NodeDescriptor, bool> _filterFunction;
    public NodeFilterFunction(Func<NodeDescriptor, bool> filterFunction)
    {
        _filterFunction = filterFunction ?? throw new ArgumentNullException(nameof(filterFunction));
    }
    public static explicit operator NodeFilterFunction(Func<NodeDescriptor, bool> filterFunction)
    {
        return new NodeFilterFunction(filterFunction);
    }

    public bool Matches(NodeDescriptor nodeDescriptor)
    {
        return _filterFunction(nodeDescriptor);
    }

    public bool ShouldExit()
    {
        return false;
    }
}
