using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.AlleZo;
using JalveLor.Exceptions;
using JalveLor.Interfaces;
using JalveLor.RalretraParser;

namespace JalveLor.Linking;

/// <summary>
/// Discovers the nodes behind a linkable protocol, connects a link to each and keeps them. The
/// root node stands for link 0, where the link manager commands go. Setting the default node makes
/// its model the parser's active one, so commands without a node go to it.
/// </summary>
public class LinkHost : ILinkHost
{
    private const int DefaultTimeout = 1000;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly IAlleZo _device;
    private readonly ILoginHandler _loginHandler;
    private readonly IParser _parser;
    private readonly List<INode> _nodes = new();
    private readonly SemaphoreSlim _reconnectLock = new(1, 1);
    private INode _root;
    private INode _defaultNode;
    private uint _lastLinkId;

    public LinkHost(IAlleZo device, ILoginHandler loginHandler, IParser parser)
    {
        _device = device;
        _loginHandler = loginHandler;
        _parser = parser;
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

    public IEnumerable<INode> Nodes
    {
        get
        {
            lock (_nodes)
            {
                return _nodes.ToList();
            }
        }
    }

    public int ConnectTimeout { get; set; } = DefaultTimeout;
    public int DiscoverTimeout { get; set; } = DefaultTimeout;
    public bool LookupModelOnVersionChange { get; set; }
    public bool AutoDiscoverOnConnect { get; set; }
    public bool AutoConnect { get; set; } = true;
    public bool IsDiscovering { get; private set; }
    public INode SelectedNode { get; set; }
    public INode Root => _root;

    public INode DefaultNode
    {
        get => _defaultNode;
        set
        {
            if (value == _defaultNode) return;
            _defaultNode = value;
            if (value?.Model != null)
            {
                _parser.SetActiveModel(value.Model);
            }

            DefaultNodeChanged?.Invoke(this, value);
        }
    }

    private ILinkable Link => _device.Link;

    private RalretraModel LinkModel => Link?.Root.Model;

    public void AddNode(DeviceNode node)
    {
        lock (_nodes)
        {
            _nodes.Add(node);
        }
    }

    public void ClearNodes()
    {
        List<INode> nodes;
        lock (_nodes)
        {
            nodes = _nodes.ToList();
            _nodes.Clear();
        }

        foreach (var node in nodes)
        {
            Disconnected?.Invoke(this, node);
            (node as IDisposable)?.Dispose();
        }

        _root = null;
        SelectedNode = null;
        DefaultNode = null;
    }

    public void Close()
    {
        ClearNodes();
    }

    /// <summary>
    /// Discovers and connects the nodes the filter accepts (all when it is null). A filter that is
    /// an IMultipleDiscoversFilter repeats discovery until it is satisfied or its own timeout ends.
    /// Throws JalveLorDiscoverAndConnectFailedException when no node got connected.
    /// </summary>
    public async Task DiscoverAndConnectAsync(int timeoutMs, CancellationToken cancel, INodeConnectFilter nodeConnectFilter)
    {
        var link = Link ?? throw new JalveLorDiscoverAndConnectFailedException("The protocol in use has no link layer");
        _root = new DeviceNode(_device, _loginHandler, new NodeDescriptor(link.Root.TypeId, link.Root.Name, link), link.Root.LinkId, link, this);
        _root.SetModel(LinkModel);
        if (LinkModel != null)
        {
            _parser.SetActiveModel(LinkModel);
        }

        foreach (var descriptor in await DiscoverAsync(link, timeoutMs, cancel, nodeConnectFilter).ConfigureAwait(false))
        {
            cancel.ThrowIfCancellationRequested();
            await ConnectAsync(descriptor, ConnectTimeout, cancel).ConfigureAwait(false);
        }

        var first = Nodes.FirstOrDefault();
        if (first == null)
        {
            throw new JalveLorDiscoverAndConnectFailedException("No node could be discovered and connected");
        }

        DefaultNode ??= first;
        DiscoverAndConnectCompleted?.Invoke(this, EventArgs.Empty);
    }

    public INode[] DiscoverAndConnect(int timeoutMs)
    {
        DiscoverAndConnectAsync(timeoutMs, CancellationToken.None, null).GetAwaiter().GetResult();
        return Nodes.ToArray();
    }

    public List<NodeDescriptor> Discover(int timeout)
    {
        var link = Link ?? throw new JalveLorDiscoverAndConnectFailedException("The protocol in use has no link layer");
        return DiscoverAsync(link, timeout, CancellationToken.None, null).GetAwaiter().GetResult();
    }

    public INode Connect(string name, int typeId, int timeout)
    {
        return ConnectAsync(name, typeId, timeout, CancellationToken.None).GetAwaiter().GetResult();
    }

    public Task<INode> ConnectAsync(string name, int typeId, int timeout, CancellationToken cancel)
    {
        return ConnectAsync(new NodeDescriptor(typeId, name, Link), timeout, cancel);
    }

    public INode Reconnect(INode node, int timeout)
    {
        return ReconnectAsync(node, timeout, CancellationToken.None).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Connects the node's link again under the same link id; the node stays the same object when
    /// the device keeps that id, else a new node takes its place.
    /// </summary>
    public async Task<INode> ReconnectAsync(INode node, int timeout, CancellationToken cancel)
    {
        var descriptor = new NodeDescriptor(node.Type, node.Name, Link, node.TracebackId);
        var newLinkId = await ConnectLinkAsync(node.Id, descriptor, timeout, cancel).ConfigureAwait(false);
        if (newLinkId == null)
        {
            return null;
        }

        if (newLinkId == node.Id)
        {
            Connected?.Invoke(this, node);
            return node;
        }

        lock (_nodes)
        {
            _nodes.Remove(node);
        }

        var replacement = await InitializeNodeAsync(descriptor, newLinkId.Value, cancel).ConfigureAwait(false);
        if (replacement != null && DefaultNode == node)
        {
            DefaultNode = replacement;
        }

        return replacement;
    }

    /// <summary>
    /// Reconnects the node with the link id, unless a reconnect is already running: then the
    /// second value is false and nothing is done.
    /// </summary>
    public async Task<(INode, bool)> InternalReconnectAsync(uint linkId, int timeout, CancellationToken cancel)
    {
        if (!await _reconnectLock.WaitAsync(0, cancel).ConfigureAwait(false))
        {
            return (null, false);
        }

        try
        {
            var node = Nodes.FirstOrDefault(n => n.Id == linkId);
            if (node == null)
            {
                _logger.Warn($"No node with link id {linkId} to reconnect");
                return (null, true);
            }

            return (await ReconnectAsync(node, timeout, cancel).ConfigureAwait(false), true);
        }
        finally
        {
            _reconnectLock.Release();
        }
    }

    /// <summary>
    /// Loads the model of the version and gives it to the node; activateModel also makes it the
    /// parser's active model. A model that cannot be loaded leaves the node as it was, and raises
    /// LoadModelFailed when notifyListeners is set.
    /// </summary>
    public async Task SetModelAsync(INode node, string modelVersion, CancellationToken cancel, bool activateModel = false, bool notifyListeners = true)
    {
        var model = await _parser.LoadModelAsync(modelVersion, cancel).ConfigureAwait(false);
        if (model == null)
        {
            _logger.Error($"Could not load model {modelVersion} for node {node}");
            if (notifyListeners)
            {
                LoadModelFailed?.Invoke(this, node);
            }

            return;
        }

        node.SetModel(model);
        if (activateModel)
        {
            _parser.SetActiveModel(model);
        }
    }

    /// <summary>
    /// Sends the discover command on the root link and collects the answers for the timeout. Each
    /// answer is mapped by the protocol's DiscoverNodeFilter; a node answering twice counts once.
    /// </summary>
    private async Task<List<NodeDescriptor>> DiscoverAsync(ILinkable link, int timeoutMs, CancellationToken cancel, INodeConnectFilter filter)
    {
        var seen = new List<NodeDescriptor>();
        var accepted = new List<NodeDescriptor>();
        using var exit = CancellationTokenSource.CreateLinkedTokenSource(cancel);

        void OnResponse(object sender, ResponseOkArgs args)
        {
            var descriptor = link.DiscoverNodeFilter(args.Element);
            if (descriptor == null) return;

            lock (seen)
            {
                if (seen.Any(d => d.TypeId == descriptor.TypeId && d.Name == descriptor.Name)) return;
                seen.Add(descriptor);
                Discovered?.Invoke(this, descriptor);
                if (filter == null || filter.Matches(descriptor))
                {
                    accepted.Add(descriptor);
                }

                if (filter?.ShouldExit() == true)
                {
                    exit.Cancel();
                }
            }
        }

        var protocol = _device.Protocol;
        IsDiscovering = true;
        BeginDiscover?.Invoke(this, EventArgs.Empty);
        protocol.HandleResponse += OnResponse;
        try
        {
            var repeatFor = (filter as IMultipleDiscoversFilter)?.DiscoverTimeout ?? 0;
            var elapsed = Stopwatch.StartNew();
            do
            {
                // Timeout 0: the answers are many, they are collected above rather than awaited.
                await _device.SendAsync(link.DiscoverCommand(_root), cancel, 0, true, LinkModel, 0).ConfigureAwait(false);
                try
                {
                    await Task.Delay(timeoutMs, exit.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancel.IsCancellationRequested)
                {
                }
            } while (!exit.IsCancellationRequested && elapsed.ElapsedMilliseconds < repeatFor);
        }
        finally
        {
            protocol.HandleResponse -= OnResponse;
            IsDiscovering = false;
            EndDiscover?.Invoke(this, EventArgs.Empty);
        }

        cancel.ThrowIfCancellationRequested();
        lock (seen)
        {
            return accepted.ToList();
        }
    }

    private async Task<INode> ConnectAsync(NodeDescriptor descriptor, int timeout, CancellationToken cancel)
    {
        var linkId = await ConnectLinkAsync(Interlocked.Increment(ref _lastLinkId), descriptor, timeout, cancel).ConfigureAwait(false);
        return linkId == null ? null : await InitializeNodeAsync(descriptor, linkId.Value, cancel).ConfigureAwait(false);
    }

    /// <summary>
    /// Asks the device for a link with the id to the described node; returns the link id the
    /// device answered, or null when it refused or did not answer.
    /// </summary>
    private async Task<uint?> ConnectLinkAsync(uint linkId, NodeDescriptor descriptor, int timeout, CancellationToken cancel)
    {
        BeginConnect?.Invoke(this, descriptor);
        var response = await _device.SendAsync(Link.ConnectCommand(linkId, descriptor), cancel, timeout, true, LinkModel, 0).ConfigureAwait(false);
        if (response.ResponseResult != ResponseResult.Ok)
        {
            _logger.Warn($"Failed to connect {descriptor}: {response.ResponseResult} {response.Error}");
            ConnectFailed?.Invoke(this, descriptor);
            return null;
        }

        return response.OutParameters.TryGetValue("newLinkId", out var newLinkId) ? newLinkId.ValueAsUInt32 : linkId;
    }

    /// <summary>
    /// Adds the node with the link model, asks for its payload type and reads its model version,
    /// model, static id and name. A node that does not answer the payload type keeps the default
    /// one; a node that fails the rest is removed and InitFailed raised.
    /// </summary>
    private async Task<INode> InitializeNodeAsync(NodeDescriptor descriptor, uint linkId, CancellationToken cancel)
    {
        var node = new DeviceNode(_device, _loginHandler, descriptor, linkId, Link, this);
        node.SetModel(LinkModel);
        AddNode(node);
        try
        {
            var payloadType = await _device.SendAsync(Link.SetPayloadTypeCommand(), cancel, ConnectTimeout, true, LinkModel, linkId).ConfigureAwait(false);
            if (payloadType.ResponseResult == ResponseResult.Ok)
            {
                node.PayloadType = Link.DecodePayloadType(payloadType);
            }

            await node.InitializeAsync(cancel).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _logger.Error(e, $"Failed to initialize node {node}");
            lock (_nodes)
            {
                _nodes.Remove(node);
            }

            InitFailed?.Invoke(this, node);
            return null;
        }

        Connected?.Invoke(this, node);
        return node;
    }
}
