/*
 * A limited-nodes filter, built from a set of node descriptors, that also carries a discover
 * timeout which can be changed after construction.
 */
using System.Collections.Generic;

namespace JalveLor.Linking;

public class MinimumNodesFilter : LimitedNodesFilter, IMultipleDiscoversFilter, INodeConnectFilter
{
    public MinimumNodesFilter(IEnumerable<NodeDescriptor> nodeDescriptors, int discoverTimeout) : base(nodeDescriptors)
    {
        DiscoverTimeout = discoverTimeout;
    }

    public int DiscoverTimeout { get; set; }
}
