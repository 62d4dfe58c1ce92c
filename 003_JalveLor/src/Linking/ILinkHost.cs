/*
 * Contract for a host that discovers nodes, connects to them and keeps track of them, reporting
 * each stage through events. Events about a node not yet connected carry a NodeDescriptor
 * (BeginConnect, ConnectFailed, Discovered), while those about a connected node carry an INode
 * (Connected, InitFailed, Disconnected, LoadModelFailed). Connect, reconnect and
 * discover-and-connect each come in a synchronous and a Task-returning form, and only the
 * Task-returning methods take a CancellationToken.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using JalveLor.RalretraParser;

namespace JalveLor.Linking
{


    public interface ILinkHost
    {
        event EventHandler<NodeDescriptor> BeginConnect;
        event EventHandler<INode> Connected;
        event EventHandler<NodeDescriptor> ConnectFailed;
        event EventHandler<INode> InitFailed;
        event EventHandler<INode> Disconnected;
        event EventHandler<NodeDescriptor> Discovered;
        event EventHandler BeginDiscover;
        event EventHandler EndDiscover;
        event EventHandler<INode> LoadModelFailed;
        event EventHandler<string> ModelNotLinkable;
        event EventHandler DiscoverAndConnectCompleted;
        event EventHandler<INode> DefaultNodeChanged;

        IEnumerable<INode> Nodes { get; }

        int ConnectTimeout { set; get; }
        INode Root { get; }
        /// <summary>
        /// DefaultNode is read-only here and changes are announced through DefaultNodeChanged,
        /// whereas SelectedNode can be set directly.
        /// </summary>
        INode DefaultNode { get; }
        int DiscoverTimeout { set; get; }
        bool LookupModelOnVersionChange { get; set; }

        bool AutoDiscoverOnConnect { get; set; }
        bool AutoConnect { get; set; }

        bool IsDiscovering { get; }

        INode SelectedNode { get; set; }

        void ClearNodes();

        void Close();

        Task<INode> ReconnectAsync(INode node, int timeout, System.Threading.CancellationToken cancel);

        INode Reconnect(INode node, int timeout);

        INode Connect(string name, int typeId, int timeout);
        Task<INode> ConnectAsync(string name, int typeId, int timeout, System.Threading.CancellationToken cancel);

        INode[] DiscoverAndConnect(int timeoutMs);
        /// <summary>
        /// Unlike DiscoverAndConnect, which returns the connected nodes as an array, this form
        /// returns no nodes and also takes an INodeConnectFilter.
        /// </summary>
        Task DiscoverAndConnectAsync(int timeoutMs, System.Threading.CancellationToken cancel, INodeConnectFilter nodeConnectFilter);
        List<NodeDescriptor> Discover(int timeout);

        /// <summary>
        /// activateModel defaults to false and notifyListeners to true, so a call with only node,
        /// version and token uses those two values.
        /// </summary>
        Task SetModelAsync(INode node, string modelVersion, System.Threading.CancellationToken cancel, bool activateModel=false, bool notifyListeners=true);

    }
}
