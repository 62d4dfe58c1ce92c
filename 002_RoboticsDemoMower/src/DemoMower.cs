using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using NLog;
using Robotics.DemoMower.Behaviors;
using Robotics.DemoMower.Models;
using Robotics.DemoMower.Protocol;
using Robotics.DemoMower.RalretraManagers;
using JalveLor.Interfaces;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;
using JalveLor.RalretraSync;

namespace Robotics.DemoMower;

/// <summary>
/// Simulated mower that keeps the model, the RALRETRA definitions, the node links and the connected
/// clients, and sends each complete message to the legacy or the linked handler.
/// </summary>
public class DemoMower : IDisposable, IMowerModelSupplier
{
    private const string DefaultClientId = "DefaultClient";
    private readonly LegacyMessageHandler _legacyMessageHandler;
    private readonly LinkedMessageHandler _linkedMessageHandler;
    private readonly IDictionary<uint, NodeLink> _nodeLinks = new Dictionary<uint, NodeLink>();
    private readonly IParser _parser;
    private readonly bool _parserOwnedByDemoMower;
    private readonly IReadOnlyCollection<IBehavior> _behaviors;
    private readonly ConcurrentDictionary<string, RalretraModel> _ralretraModels = new();
    private readonly ConcurrentDictionary<string, DemoMowerClient> _clients = new();
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private CancellationTokenSource? _behaviorCancellationTokenSource;

    public DemoMower(
        MowerModel? optionalMowerModel = null,
        IParser? optionalParser = null,
        IBehavior[]? behaviors = null)
    {
        // The parser is disposed with this mower only when the constructor created it; a parser
        // passed in stays owned by the caller.
        _parserOwnedByDemoMower = optionalParser == null;
        _parser = optionalParser ?? new Parser();
        // The node definitions shipped beside the demo mower go into the parser's disk cache, where
        // LoadModelAsync looks for them.
        if (_parser is Parser { FileCache: RalretraModelFileCache fileCache })
        {
            ShippedRalretraDefinitions.InstallInto(fileCache);
        }
        // The default and FOTA backend definitions are loaded from embedded JSON before the
        // handlers are built, because the linked handler takes the default model at construction.
        _ralretraModels[DefaultRalretraDefinition.Name] = _parser.LoadModelFromJson(
                                                    DefaultRalretraDefinition.Name,
                                                    DefaultRalretraDefinition.Definition);
        _ralretraModels[FotaBackendRalretraDefinition.Name] = _parser.LoadModelFromJson(
                                                        FotaBackendRalretraDefinition.Name,
                                                        FotaBackendRalretraDefinition.Definition);
        MowerModel = optionalMowerModel ?? new MowerModel();
        _legacyMessageHandler = new LegacyMessageHandler(this);
        _linkedMessageHandler = new LinkedMessageHandler(this, _ralretraModels[DefaultRalretraDefinition.Name]);
        RalretraManager = new RalretraManagerChain(this);
        // The default client always exists under a fixed id, so SerialIo can index it without a
        // check.
        _clients.TryAdd(DefaultClientId, new DemoMowerClient(this, DefaultClientId));
        _behaviors = behaviors ?? [];

        // Behaviours start at once from the constructor and run in the background, so they may see
        // the mower before PreloadRalretraDefinitionsAsync has finished.
        if (_behaviors.Count != 0)
        {
            StartBehaviorHandling();
        }
    }

    public ISerialIO SerialIo => _clients[DefaultClientId].GetSerialIo();
    public MowerModel MowerModel { get; private set; }
    internal IRalretraManager RalretraManager { get; }

    /// <summary>
    /// Prefer this over the constructor when every node's RALRETRA model must be cached before the first
    /// message arrives.
    /// </summary>
    public static async Task<DemoMower> CreateAsync(MowerModel? optionalMowerModel = null, IParser? optionalParser = null)
    {
        var mower = new DemoMower(optionalMowerModel, optionalParser);
        await mower.PreloadRalretraDefinitionsAsync();
        return mower;
    }

    /// <summary>
    /// Loads every node's RALRETRA version that is not cached yet, one at a time; a version that fails
    /// to load makes the returned task fail.
    /// </summary>
    public async Task PreloadRalretraDefinitionsAsync()
    {
        foreach (var node in MowerModel.Nodes)
        {
            if (!_ralretraModels.ContainsKey(node.RalretraVersion))
            {
                await GetRalretraModelAsync(node.RalretraVersion);
            }
        }
    }

    public async Task<byte[]> HandleCompleteMessageAsync(byte[] message)
    {
        // A second byte of 253 marks a linked message; every other value goes to the legacy
        // handler. A message shorter than two bytes throws IndexOutOfRangeException.
        return message[1] == LinkManagerEncoder.LinkedPacketType
            ? await _linkedMessageHandler.HandleMessageAsync(message)
            : _legacyMessageHandler.HandleMessage(message);
    }

    public void Dispose()
    {
        _behaviorCancellationTokenSource?.Cancel();
        _behaviorCancellationTokenSource?.Dispose();

        if (_parserOwnedByDemoMower)
        {
            _parser.Dispose();
        }

        // The keys are copied first because RemoveClient changes the dictionary during the loop.
        foreach (var clientId in _clients.Keys.ToList())
        {
            RemoveClient(clientId);
        }

        if (RalretraManager is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    public void TriggerDisconnect()
    {
        _logger.Warn("DemoMower triggering disconnect");

        // Only terminates the serial connections; the clients stay registered and can be used
        // again.
        foreach (var clientId in _clients.Keys)
        {
            _logger.Trace("Triggered disconnect for client: {clientId}", clientId);
            _clients[clientId].GetSerialIo().Terminate();
        }
    }

    /// <summary>
    /// Sets the MowerModel from either a path to a file ending in .json or a JSON string literal
    /// </summary>
    /// <param name="filePathOrJson">Path to a file or a JSON literal</param>
    public void SetMowerModel(string filePathOrJson)
    {
        // Only the ".json" suffix is checked, case-sensitively, so a path with any other ending is
        // parsed as a JSON literal.
        if (filePathOrJson.EndsWith(".json"))
        {
            _logger.Info("Loading MowerModel from file: {0}", filePathOrJson);
            using var stream = File.OpenRead(filePathOrJson);
            SetMowerModel(MowerModel.Parse(stream));
        }
        else
        {
            _logger.Info("Loading MowerModel from JSON");
            SetMowerModel(MowerModel.Parse(filePathOrJson));
        }
    }

    /// <summary>
    /// Sets the MowerModel and preloads RALRETRA definitions for all nodes in the model
    /// </summary>
    /// <param name="mowerModel">The mowermodel</param>
    public void SetMowerModel(MowerModel mowerModel)
    {
        MowerModel = mowerModel;
        // Not awaited: the new model is in place at once, but its RALRETRA definitions load in the
        // background and any load error is not seen by the caller.
        PreloadRalretraDefinitionsAsync();
    }

    /// <summary>
    /// Create a new client instance representing a separate connection to the DemoMower.
    /// This can be used to e.g. test multiple connection handling in the same DemoMower model.
    /// The <paramref name="overrideClientId"/> parameter can be used to set a custom ClientId. Make sure to keep it unique
    /// </summary>
    /// <param name="overrideClientId">Override a custom client id</param>
    /// <returns>The new DemoMower client</returns>
    public DemoMowerClient CreateNewClient(string? overrideClientId = null)
    {
        var client = new DemoMowerClient(this, overrideClientId);
        if (!_clients.TryAdd(client.Id, client))
        {
            throw new ArgumentException($"A client with id {client.Id} already exists", nameof(overrideClientId));
        }

        _logger.Info("Added client: {clientId}", client.Id);
        return client;
    }

    /// <summary>
    /// Removes client and terminates it, signals a disconnection to the clients
    /// </summary>
    /// <param name="client">The client</param>
    public void RemoveClient(DemoMowerClient client)
    {
        RemoveClient(client.Id);
    }

    internal RalretraModel? GetCachedRalretraModel(NodeLink nodeLink)
    {
        return GetCachedRalretraModel(nodeLink.Node.RalretraVersion);
    }

    internal RalretraModel? GetCachedRalretraModel(string ralretraVersion)
    {
        return _ralretraModels.GetValueOrDefault(ralretraVersion);
    }

    /// <summary>
    /// Two callers that miss the cache at the same moment both load the model; TryAdd keeps the
    /// first, and the second caller gets its own loaded instance.
    /// </summary>
    internal async Task<RalretraModel> GetRalretraModelAsync(string ralretraVersion)
    {
        if (_ralretraModels.TryGetValue(ralretraVersion, out var cachedModel))
        {
            return cachedModel;
        }

        var model = await _parser.LoadModelAsync(ralretraVersion, CancellationToken.None);
        _ralretraModels.TryAdd(ralretraVersion, model);
        return model;
    }

    internal bool TryCreateLink(
        uint linkId,
        int nodeType,
        string? optionalNodeNameFilter,
        [NotNullWhen(true)] out NodeLink? nodeLink)
    {
        // Without a name filter the first node of the type is taken; with a filter, more than one
        // match makes SingleOrDefault throw.
        var node = string.IsNullOrEmpty(optionalNodeNameFilter)
            ? MowerModel.Nodes.FirstOrDefault(n => n.Type == nodeType)
            : MowerModel.Nodes.SingleOrDefault(n => n.Type == nodeType && n.Name == optionalNodeNameFilter);

        if (node == null)
        {
            nodeLink = null;
            return false;
        }

        // An existing link id is kept as it is, so a second create with the same id returns the
        // old link, even when it points at another node.
        _nodeLinks.TryAdd(linkId, new NodeLink(linkId, node));
        nodeLink = _nodeLinks[linkId];
        return true;
    }

    internal bool TryGetNodeLink(
        uint linkId,
        [NotNullWhen(true)] out NodeLink? nodeLink)
    {
        if (!_nodeLinks.TryGetValue(linkId, out nodeLink))
        {
            nodeLink = null;
            return false;
        }

        // A link whose node has left the model, for example after a firmware node replacement, is
        // dropped here and the caller must create it again.
        if (!MowerModel.Nodes.Contains(nodeLink.Node))
        {
            _nodeLinks.Remove(linkId);
            nodeLink = null;
            _logger.Warn($"Node for link {linkId} did not exist anymore, link removed");
            return false;
        }

        return true;
    }

    private void StartBehaviorHandling()
    {
        // Cancels any earlier run before the new token source replaces it.
        _behaviorCancellationTokenSource?.Cancel();
        _behaviorCancellationTokenSource = new CancellationTokenSource();

        var tasks = new List<Task>();
        foreach (var behavior in _behaviors)
        {
            _logger.Info("Starting behavior: {behaviorName}", behavior.GetType().Name);
            tasks.Add(behavior.ExecuteAsync(this, _behaviorCancellationTokenSource.Token));
        }

        // Not awaited; faults are only logged, and a cancelled run is not logged.
        Task.WhenAll(tasks).ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                _logger.Error(t.Exception, "Behavior handling failed");
            }
        });
    }

    private void RemoveClient(string clientId)
    {
        if (!_clients.ContainsKey(clientId))
        {
            return;
        }

        _logger.Info("Removing client: {clientId}", clientId);
        // After the ContainsKey check this fails only if another thread removed the client in the
        // meantime.
        if (!_clients.TryRemove(clientId, out var client))
        {
            _logger.Error("Client {clientId} could not be removed", clientId);
            return;
        }

        client.Dispose();
    }
}
