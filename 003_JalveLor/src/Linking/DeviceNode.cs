/*
 * Represents one node reached through a shared device connection. It forwards sends, opens and
 * auto-detect control to the wrapped IAlleZo under this node's link id, while keeping its own
 * model, name, static id, connection status and enabled flag. InitializeAsync queries the version
 * and hands it to the link host, then reads the static id, and fetches the name only when none is
 * known. Asynchronous sends turn device exceptions into a NoRalretraElement plus a SendFailed
 * event, and the synchronous wrappers block on them. Attribute reads and writes go either through
 * AttributeManager or, for legacy script calls, straight to the native attributes handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Interfaces;
using JalveLor.NativeAttributes;
using JalveLor.NativeAttributes.Models;
using JalveLor.InternalAttributes;
using JalveLor.Format;
using JalveLor.Protocols.Creators;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.Robotics;

namespace JalveLor.Linking;

public class DeviceNode : INode, IAlleZo, IDisposable
{
    private const string LegacyScriptMethodWarning = "Legacy method, only scripts should call this method";
    /// <summary>
    /// Default timeout in milliseconds for sends; the Send overloads, SendAsync and the
    /// initialization queries all take this constant as their default.
    /// </summary>
    private const int DefaultResponseTimeout = 300;
    
	public DeviceNode(IAlleZo device, ILoginHandler loginService, NodeDescriptor descriptor, uint linkId, Linking.ILinkable parent, ILinkHost host)
	{
		_device = device;
		_loginService = loginService;
		_state = AlleZoConnectionStatus.Connected;
		_parent = parent;
		_descriptor = descriptor;
		_linkId = linkId;
		_port = 0;
        _host = host;

        // Native attribute support only exists when the device is a concrete AlleZo with a
        // parser. For any other IAlleZo the handler stays null, and the legacy attribute
        // methods below would then throw.
        if (device is AlleZo.AlleZo alleZo)
        {
            _nativeAttributesHandler = new NativeAttributesHandler(this, alleZo.Parser);
        }

        // _state is already Connected from the assignment above, so the setter's equality check
        // raises no ConnectionStatusChanged event here.
        ConnectionStatus = AlleZoConnectionStatus.Connected;
	}
    

#region Events 

    public event EventHandler<string> CustomModelPathSet;
    public event EventHandler CustomModelPathRemoved;
	public event EventHandler<RalretraModel> ModelChanged ;
	public event EventHandler<string> RalretraDefinitionMissing;
	public event EventHandler<string> SendFailed;
	public event EventHandler<ResponseTimedOutArgs> ResponseTimedOut;
	public event EventHandler<ResponseNotOkArgs> ResponseNotOkReceived;
	public event EventHandler<RalretraResponseEventArgs> ResponseReceived;
	public event EventHandler<IProtocol> ProtocolChanged;
	public event EventHandler<AlleZoConnectionStatus> ConnectionStatusChanged;
	public event EventHandler<ILinkable> LinkChanged;
    public event EventHandler<bool> OnEnabled;
    public event EventHandler<string> NameChanged;
    private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
    public event EventHandler<ProtocolEventArgs> AlleZoEventReceived;
    public event EventHandler<ProtocolLogEventArgs> AlleZoLogEventReceived;
#endregion

#region Properties

    public int ResponseTimeout { get; set; } = DefaultResponseTimeout;
    private readonly ILinkHost _host;
    
	private readonly AlleZo.IAlleZo _device;
	private readonly AlleZo.ILoginHandler _loginService;
	private readonly ILinkable _parent;
	private readonly NodeDescriptor _descriptor;
	private readonly uint _linkId;
    private readonly NativeAttributesHandler _nativeAttributesHandler;
    private readonly int _port;
    /// <summary>
    /// Stays 0 until SetStaticId reads a nodeId out parameter from the device.
    /// </summary>
    private byte _staticId;
	private AlleZoConnectionStatus _state;
	private RalretraModel _currentModel;
    private bool _enabled;

	
	public uint Id => _linkId;
    public byte StaticId => _staticId;

    public ILinkHost LinkHost => _host;

    public bool IsRouting => _port > 0;

	public RalretraModel Model
	{
	    get => _currentModel;
		set
		{
			// The static Equals handles null on either side, so assigning the current model again,
			// or null when none is set, raises no events.
			if (Equals(value, _currentModel) == false)
			{
				_currentModel = value;
				ModelChanged?.Invoke(this, value);
				// ModelChanged fires first; a null model then marks the node NotFound, which
				// raises ConnectionStatusChanged only if the status actually changes.
				if (value == null)
					ConnectionStatus = AlleZoConnectionStatus.NotFound;
			}
		}
	}
	public AlleZoConnectionStatus ConnectionStatus {
		get => _state;
		set
		{
			if (value != _state)
			{
				_state = value;
				ConnectionStatusChanged?.Invoke(this, value);
			}
		}
	}
    /// <summary>
    /// Empty string when no model is set or its Version is null; ModelName returns this same value.
    /// </summary>
    public string ModelVersion => _currentModel?.Version ?? string.Empty;

	public string Name => _descriptor.Name;

    public bool Enabled {
        get => _enabled;
        set
        {
            if(value != _enabled){
                _enabled = value;
                OnEnabled?.Invoke(this, _enabled);
            }
            
        } 
    }
    public uint TracebackId => _descriptor.TracebackId;

	public int Port => _port;

	/// <summary>
	/// Hard cast: throws InvalidCastException when the parent given to the constructor does not
	/// implement IProtocol.
	/// </summary>
	public IProtocol Protocol => (IProtocol) _parent;
	public int Type => _descriptor.TypeId;
	public ILinkable Link => _device.Link;
    public bool UseAutoDetectConnected { get => _device.UseAutoDetectConnected; set => _device.UseAutoDetectConnected = value; }
    public string StatusMessage => "LinkManager.GetVersionString()";
    public int PayloadType { get; set; }
    public string ModelName => ModelVersion;
    public string ConnectionString => _device.ConnectionString;

    #endregion

    /// <summary>
    /// Builds a fresh descriptor from the node's type, name and parent on each conversion, so it is
    /// not the descriptor instance this node holds.
    /// </summary>
    public static implicit operator NodeDescriptor(DeviceNode node)
    {
        return new NodeDescriptor(node.Type, node.Name, node._parent, 0);
    }

    public void Dispose()
    {
        // Only drops the model reference. It bypasses the Model setter, so no ModelChanged event
        // fires and the connection status is left unchanged.
        _currentModel = null;
    }

    public void Close()
    {
    }

    #region AlleZo interface
    public void EnableAutoDetectConnected() => _device.EnableAutoDetectConnected();
    public void DisableAutoDetectConnected() => _device.DisableAutoDetectConnected();
    public void LockAutoDetectConnected() => _device.LockAutoDetectConnected();
    public void UnlockAutoDetectConnected() => _device.UnlockAutoDetectConnected();
    public void EnableEventCache() => _device.EnableEventCache();
    public void DisableEventCache() => _device.DisableEventCache();


    /// <summary>
    /// This blocks the caller until SendAsync completes. SendAsync catches send exceptions itself,
    /// so a failed send returns a NoRalretraElement instead of throwing here.
    /// </summary>
    public RalretraElement Send(string message, int timeoutMs = DefaultResponseTimeout, bool silent = false, RalretraModel model = null)
    {
        var task = SendAsync(message,CancellationToken.None,timeoutMs, silent, model);
        task.Wait();
        return task.Result;
    }
    public int Send(string message, Action<RalretraElement> receivedAction)
    {
        // Uses this node's link id and current model. The overload below lets the caller pick
        // both, and passes its model as given, with no fallback to the current one.
        return _device.Send(message, receivedAction, _linkId, _currentModel);
    }
    public int Send(string message, Action<RalretraElement> receivedAction, uint linkId, RalretraModel model = null)
    {
        return _device.Send(message, receivedAction, linkId, model);
    }
    public void FirmwareUpdateWillBegin()
    {
        _device.FirmwareUpdateWillBegin();
    }
    public void FirmwareUpdateDidEnd()
    {
        _device.FirmwareUpdateDidEnd();
    }
    #endregion
    
    public async Task InitializeAsync(CancellationToken cancel)
    {
        // The model is queried first because SetStaticId checks Model before sending and skips the
        // static id entirely when there is none. Refresh runs only when the descriptor has no name
        // yet.
        await QueryAndAssignModel(cancel);
        await SetStaticId(cancel);
        if(string.IsNullOrEmpty(Name))
            await Refresh(cancel);
    }
    
    public async Task Refresh(CancellationToken cancel)
    {
        var result = await SendAsync(_device.Link.GetNodeNameCommand(_linkId, _descriptor), cancel, DefaultResponseTimeout, true, null, 0u);
        // A NoRalretraElement, which SendAsync returns when the device throws, counts as failure
        // just like null or a non-Ok response, and all three throw DeviceNodeException.
        if (result != null && result is not NoRalretraElement && (int)result.ResponseResult == (int)ResponseResult.Ok)
        {
            var name = _device.Link.GetNodeName(result);
            // A blank name from the link leaves the old name in place and raises no NameChanged
            // event.
            if(!string.IsNullOrWhiteSpace(name))
            {
                _descriptor.Name = name;
                NameChanged?.Invoke(this, name);
            }
        }
        else
        {
            throw new DeviceNodeException($"Failed to initialize node {this}, get name failed.");
        }
    }

    public async Task QueryAndAssignModel(CancellationToken cancel)
    {
        var result = await SendAsync(_device.Link.GetVersionStringCommand(_linkId, _descriptor), cancel, DefaultResponseTimeout, true, null, _linkId);
        // The property pattern fails on a null result as well as on any ResponseResult other than
        // Ok, so both go to the throw below.
        if (result is { ResponseResult: ResponseResult.Ok })
        {
            var version = _device.Link.GetModelVersion(result);
            // A blank version is not an error: the method returns without setting a model, and
            // SetStaticId will then skip its query.
            if (!string.IsNullOrWhiteSpace(version))
            {
                await _host.SetModelAsync(this, version, cancel, notifyListeners: false);
            }
        }
        else
        {
            throw new DeviceNodeException($"Failed to initialize node {this}, get version failed.");
        }
    }

    public bool LoginService()
    {
        return _loginService.LoginServiceOnNode(this);
    }

    public bool LoginAdvanced()
    {
        return _loginService.LoginAdvancedOnNode(this);
    }

    public NativeAttributesHandler GetNativeAttributesHandler()
    {
        return _nativeAttributesHandler;
    }


    public virtual async Task<RalretraElement> SendAsync(string message, CancellationToken cancel, int timeoutMs = DefaultResponseTimeout, bool silent = false, RalretraModel model = null, uint? linkId = null)
    {
        // This sentinel is returned whenever the device throws. Callers therefore get a
        // NoRalretraElement rather than an exception.
        RalretraElement result = new NoRalretraElement();
        try
        {
            result = await _device.SendAsync(
                message, cancel, timeoutMs, silent, model ?? _currentModel, _linkId).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Both log lines run before the event, so the failure is recorded even if a subscriber
            // throws.
            _logger.Error($"Failed to send {message} on node {this}, exception was thrown.");
            _logger.Error(e);
            // A throwing SendFailed subscriber is logged and swallowed here, so SendAsync still
            // returns the sentinel instead of failing.
            try
            {
                SendFailed?.Invoke(this, e.Message);
            }
            catch (Exception ie)
            {
                _logger.Error(ie);
            }
        }

        return result;
    }

    public string GetAttributes(string filter, AttributeMode attributeMode = AttributeMode.All)
    {
        // Blocks with GetAwaiter().GetResult(), which rethrows the original exception rather than
        // an AggregateException. The native attributes handler is passed even when it is null for
        // a non-AlleZo device.
        return AttributeManager.GetAsJsonAsync(filter, new PassThroughSendHelper(this), GetNativeAttributesHandler(), Model, attributeMode, AttributeJsonFormat.V1)
            .GetAwaiter()
            .GetResult();
    }

    // Legacy methods below

    [Obsolete("Legacy method, only scripts should call this method")]
    public NativeAttributeGetResult GetAttributes(string filter, int timeout, bool silent)
    {
        _logger.Info("Using legacy implementation of GetAttributes");
        // The last two boolean arguments are false here; the includeRaw overload below passes
        // includeRaw in both positions.
        return _nativeAttributesHandler.GetAsync(filter, CancellationToken.None, timeout, silent, false, false)
            .GetAwaiter()
            .GetResult();
    }
    [Obsolete("Use other GetAttributes-overload instead")]
    public NativeAttributeGetResult GetAttributes(string filter, bool includeRaw, int timeout = DefaultResponseTimeout, bool silent = false)
    {
        _logger.Info("Using legacy implementation of GetAttributes");
        return _nativeAttributesHandler.GetAsync(filter, CancellationToken.None, timeout, silent, includeRaw, includeRaw)
            .GetAwaiter()
            .GetResult();
    }
    [Obsolete("Use GetAttributes instead")]
    public NativeAttributeBinaryResult GetRawAttribute(string filter, int timeoutMs = DefaultResponseTimeout, bool silent = false, RalretraModel model = null)
    {
        _logger.Info("Using legacy method: GetRawAttribute");
        return _nativeAttributesHandler.GetRawAsync(filter, CancellationToken.None, timeoutMs, silent).GetAwaiter().GetResult();
    }

    [Obsolete("Legacy method, only scripts should call this method")]
    public ChecksumResult GetRawAttributeChecksum(string filter, int timeoutMs = DefaultResponseTimeout, bool silent = false)
    {
        _logger.Info("Using legacy method GetRawAttributeChecksum");
        return _nativeAttributesHandler.GetRawChecksumAsync(filter, CancellationToken.None, timeoutMs, silent).GetAwaiter().GetResult();
    }

    public bool SetAttributes(string jsonAttributes, AttributeMode attributeMode = AttributeMode.All, NativeAttributesSetMethod setMethod = NativeAttributesSetMethod.Set)
    {
        // Like GetAttributes, this blocks on AttributeManager and works against the node's current
        // Model; the bool is whatever the manager reports.
        return AttributeManager.SetJsonAsync(jsonAttributes, new PassThroughSendHelper(this), GetNativeAttributesHandler(), Model, attributeMode, setMethod).GetAwaiter().GetResult();
    }

    // Legacy method below.

    [Obsolete("Legacy method, only scripts should call this method")]
    public NativeAttributeSetResult SetRawAttribute(string filter, byte[] data, int timeoutMs = DefaultResponseTimeout, bool silent = false, RalretraModel model = null)
    {
        _logger.Info("Using legacy method SetRawAttribute");
        return _nativeAttributesHandler.SetRawAsync(filter, data, CancellationToken.None, timeoutMs, silent).GetAwaiter().GetResult();
    }

    public override string ToString()
    {
	    // A null model or a null Version both give "(empty model)". Example for link id 5: no
	    // model gives "{descriptor}@5 - (empty model)", while a model whose Version is empty gives
	    // "{descriptor}@5 " with the suffix dropped.
	    var versionString = _currentModel?.Version ?? "(empty model)";
	    return $"{_descriptor}@{Id} " + (!string.IsNullOrWhiteSpace(versionString) ? "- " + versionString : "");
    }

    public void SetModel(RalretraModel model)
    {
        // The handler exists only for concrete AlleZo devices. It is updated before the Model
        // setter, so it already holds the new model when ModelChanged fires; a null model also
        // sets status NotFound.
        if(_nativeAttributesHandler != null)
        {
            _nativeAttributesHandler.OverrideRalretraModel(model);
        }
        Model = model;
    }

    public AlleZoConnectionStatus Open(ProtocolCreator creator)
    {
        return _device.Open(creator);
    }
    
    public Task<AlleZoConnectionStatus> OpenAsync(ProtocolCreator creator, CancellationToken cancel, INodeConnectFilter filter)
    {
        return _device.OpenAsync(creator, cancel, filter);
    }

    public Task<AlleZoConnectionStatus> OpenAsync(ProtocolCreator creator, CancellationToken cancel)
    {
        return _device.OpenAsync(creator,cancel);
    }
    public Task<AlleZoConnectionStatus> OpenAsync(CancellationToken cancel)
    {
        return _device.OpenAsync(cancel);
    }

    public bool CanExecute(string message, bool validateArguments = false)
    {
        if (_device is not AlleZo.AlleZo alleZo)
            return false;

        // This returns false both for non-AlleZo devices and before any model has been
        // assigned.
        return _currentModel != null && alleZo.Parser.CanExecute(message, _currentModel, validateArguments);
    }

    /// <summary>
    /// Devices that are not AlleZo get an empty NoRalretraElement instead of an exception. The call
    /// blocks until the event arrives or the timeout ends.
    /// </summary>
    public RalretraElement SendAndAwaitEvent(string message, string eventName, int timeoutMs, bool clearEventCacheQueue = false)
    {
	    if (_device is not AlleZo.AlleZo alleZo)
		    return new NoRalretraElement();

	    return alleZo.SendAndAwaitEventAsync(message, eventName, timeoutMs, CancellationToken.None,
            _linkId, clearEventCacheQueue).GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// Same non-AlleZo fallback and blocking as SendAndAwaitEvent, but nothing is sent and no link
    /// id is passed; it only waits for the named event.
    /// </summary>
    public RalretraElement AwaitEvent(string eventName, int timeoutMs, bool clearEventCacheQueue = false)
    {
	    if (_device is not AlleZo.AlleZo alleZo)
		    return new NoRalretraElement();

	    return alleZo.AwaitEventAsync(eventName, timeoutMs, CancellationToken.None, clearEventCacheQueue)
		    .GetAwaiter().GetResult();
    }

    private async Task SetStaticId(CancellationToken cancel)
    {
        // A non-AlleZo device, a missing model, or a model that cannot execute
        // LinkManager.GetNodeId() leaves StaticId at 0 without error.
        if (_device is not AlleZo.AlleZo alleZo)
            return;
        
        if (Model != null && alleZo.Parser.CanExecute("LinkManager.GetNodeId()", Model))
        {
            var result = await SendAsync("LinkManager.GetNodeId()",cancel, DefaultResponseTimeout, true, null, _linkId);
            // Any result with ResponseResult Ok is accepted, and any other result throws. An Ok
            // reply without a nodeId out parameter leaves StaticId unchanged.
            if (result != null && (int)result.ResponseResult == (int)ResponseResult.Ok)
            {
                if(result.OutParameters.TryGetValue("nodeId", out var staticId))
                {
                    _staticId = staticId.ValueAsUInt8;
                }    
            }
            else
            {
                throw new DeviceNodeException($"Failed to initialize node {this}, get static id failed.");
            }    
        }
    }

}
