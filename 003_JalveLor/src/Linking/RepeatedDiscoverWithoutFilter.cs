/*
 * A minimum-nodes filter with an empty descriptor list that accepts every node and never signals
 * exit; its discover timeout is the only thing it configures.
 */
using System.Collections.Generic;

namespace JalveLor.Linking;

public class RepeatedDiscoverWithoutFilter : MinimumNodesFilter
{
    public RepeatedDiscoverWithoutFilter(int discoverTimeout) :
        base(new List<NodeDescriptor>(), discoverTimeout)
    {
        DiscoverTimeout = discoverTimeout;
    }

    public override bool Matches(NodeDescriptor nodeDescriptor)
    {
        return true;
    }

    public override bool ShouldExit()
    {
        return false;
    }
}
