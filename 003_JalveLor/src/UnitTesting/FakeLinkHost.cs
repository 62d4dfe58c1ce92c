/*
 * A link host for unit tests that does no discovery or connecting; it answers node queries from
 * the nodes held by a RalretraUnitTestEnvironment. Nodes, Root, DefaultNode, Connect and Reconnect
 * read the environment's node list again on each call, so nodes added to the environment show up
 * in later calls. The async methods run their synchronous counterparts and return completed tasks,
 * ignoring timeouts and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Linking;

namespace JalveLor.UnitTesting;

public class FakeLinkHost : ILinkHost
{
    public FakeLinkHost(RalretraUnitTestEnvironment ralretraTestEnvironment)
    {
        _ralretraTestEnvironment = ralretraTestEnvironment;
    }

    public event EventHandler<NodeDescriptor> BeginConnect;
    public event EventHandler<INode> Connected;
    public event EventHandler<NodeDescriptor> ConnectFailed;
    public event EventHandler<INode> InitFailed;
    public event EventHandler<INode> Disconnected;
    public event EventHandler<NodeDescriptor> Discovered;
    public event EventHandler BeginDiscover;
    public event EventHandler EndDiscover;
    public event EventHandler<INode> LoadModelFailed;
    public event EventHandler<string> ModelNotLinkable;
    public event EventHandler DiscoverAndConnectCompleted;

    public event EventHandler<INode> DefaultNodeChanged;

    public IEnumerable<INode> Nodes => _ralretraTestEnvironment.Nodes;

    public int ConnectTimeout { get; set; }

    /// <summary>
    /// The first node whose Type is 0, or null when there is none.
    /// </summary>
    public INode Root
    {
        get
        {
            return (from n in Nodes
                where n.Type == 0
                select n).FirstOrDefault();
        }
    }

    /// <summary>
    /// The first node flagged IsDefaultNode. If several are flagged, enumeration order decides; if
    /// none is, the result is null.
    /// </summary>
    public INode DefaultNode
    {
        get { return (from n in _ralretraTestEnvironment.Nodes where n.IsDefaultNode select n).FirstOrDefault(); }
    }

    public int DiscoverTimeout { get; set; }
    public bool LookupModelOnVersionChange { get; set; }
    public bool AutoDiscoverOnConnect { get; set; }
    public bool AutoConnect { get; set; }
    /// <summary>
    /// Has no setter or initializer, so it always reads false.
    /// </summary>
    public bool IsDiscovering { get; }
    public INode SelectedNode { get; set; }

    public void ClearNodes()
    {
        throw new NotImplementedException();
    }

    public void Close()
    {
        throw new NotImplementedException();
    }

    public Task<INode> ReconnectAsync(INode node, int timeout, CancellationToken cancel)
    {
        var reconnectNode = Reconnect(node, timeout);
        return Task.FromResult(reconnectNode);
    }

    /// <summary>
    /// Matches on name only, ignoring the node's type and the timeout, and returns the
    /// environment's own instance or null.
    /// </summary>
    public INode Reconnect(INode node, int timeout)
    {
        return
            (from x in _ralretraTestEnvironment.Nodes where x.Name == node.Name select x).FirstOrDefault();
    }

    /// <summary>
    /// Both name and type id must match. The timeout is not used, and null comes back when nothing
    /// matches.
    /// </summary>
    public INode Connect(string name, int typeId, int timeout)
    {
        return (from x in _ralretraTestEnvironment.Nodes where x.Name == name && x.Type == typeId select x).FirstOrDefault();
    }

    public Task<INode> ConnectAsync(string name, int typeId, int timeout, CancellationToken cancel)
    {
        var connectNode = Connect(name, typeId, timeout);
        return Task.FromResult(connectNode);
    }

    public INode[] DiscoverAndConnect(int timeoutMs)
    {
        throw new NotImplementedException();
    }

    public Task DiscoverAndConnectAsync(int timeoutMs, CancellationToken cancel, INodeConnectFilter nodeConnectFilter)
    {
        // Completes at once without touching any nodes or raising events.
        return Task.CompletedTask;
    }

    public List<NodeDescriptor> Discover(int timeout)
    {
        throw new NotImplementedException();
    }

    public Task SetModelAsync(INode node, string modelVersion, CancellationToken cancel, bool activateModel = false, bool notifyListeners = true)
    {
        throw new NotImplementedException();
    }
    private readonly RalretraUnitTestEnvironment _ralretraTestEnvironment;
    
}
