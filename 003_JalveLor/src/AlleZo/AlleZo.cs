/*
 * Connects to a device over a serial transport, turns command strings into RalretraElement
 * requests through the parser, encodes them with a swappable protocol, sends them and routes each
 * incoming response back to whoever is waiting for it. Blocking requests are registered in
 * _outstandingRequests under an id from the protocol, or under one fixed key for protocols that
 * are not IAsyncProtocol. The protocol's response handlers store the reply on the matching
 * RequestContext and signal its wait handle; callback-style sends use _pendingTransactions keyed
 * by transaction id instead. Device-initiated events pass through a queue drained by a background
 * task, and optionally through an event cache queue that serves the AwaitEvent methods, which
 * share one semaphore and the _awaited* fields. Init must run before Open, because Init creates
 * the event queue, its consumer task and the token source that the synchronous Open reads.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.NativeAttributes;
using JalveLor.NativeAttributes.Models;
using JalveLor.Protocols;
using JalveLor.Protocols.Creators;
using JalveLor.Robotics;
using JalveLor.Robotics.Cloud.Configuration;
using JalveLor.Statistics;
using JalveLor.RalretraParser;
using JalveLor.InternalAttributes;
using JalveLor.Format;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// Implements ILoginHandler and IConfigurationHandler by forwarding to the injected handlers,
    /// so the same instance can be handed to collaborators that need those interfaces. Most work
    /// happens on threads other than the caller's: the protocol raises response and event callbacks
    /// from the receive path, and two background loops deliver events to subscribers.
    /// </summary>
    public class AlleZo: IAlleZo, ILoginHandler, IConfigurationHandler, IDisposable
    {
        /// <summary>
        /// Upper bound in milliseconds for the summed wait used when RequestAndWaitAsync pipelines
        /// a request behind others. For example, a 300 ms request with 59,900 ms already
        /// outstanding sums to 60,200 and is clamped to 60,000.
        /// </summary>
        protected const int MaxAccumulatedTimeoutMs = 60000;
        public bool ReconnectOnTimeout { get; set; } = true;

        /// <summary>
        /// Starts true and is set false by OpenAsync before connecting; Close sets it back.
        /// TryConnectAsync refuses to run while it is true.
        /// </summary>
        public bool IsClosed { get; set; } = true;
        /// <summary>
        /// RequestAndWaitAsync substitutes this value whenever the timeout it receives equals
        /// DefaultResponseTimeout, so a caller who passes 300 explicitly also gets this value.
        /// </summary>
        public int ResponseTimeout { get; set; } = DefaultResponseTimeout;

        /// <summary>
        /// Doubles as a marker: a timeout equal to this value means "use ResponseTimeout" inside
        /// RequestAndWaitAsync.
        /// </summary>
        protected const int DefaultResponseTimeout = 300;
        /// <summary>
        /// Created once in the constructor and released in Dispose; members that touch it must not
        /// run after disposal.
        /// </summary>
        protected ILinkHost _linkHost;

        private const string LegacyScriptMethodWarning = "Legacy method, only scripts should call this method";
        /// <summary>
        /// Key under which every blocking request is stored when the protocol is not an
        /// IAsyncProtocol, so in that mode only one such request can be registered at a time. The
        /// serial port handlers look requests up by this key only.
        /// </summary>
        private const string RalretraElementSingleId = "tifelement-single";

        private readonly ISocketServer _socketServer;
        private readonly Logger _logger;
        private readonly IParser _parser;
        /// <summary>
        /// One stopwatch is shared by every request. BytesSent starts it, and Start on a running
        /// stopwatch does nothing, so with several requests in flight the Delay recorded by the
        /// next response or timeout counts from the earliest send since the last reset.
        /// </summary>
        private Stopwatch _stopWatch = new Stopwatch();

        private readonly AutoResetEvent _openSerialWaitHandle = new AutoResetEvent(true);
        /// <summary>
        /// Callback-style sends made through Send with an Action, keyed by the protocol's
        /// transaction id. An entry is removed after its callback runs; Close drops all entries
        /// without invoking their callbacks.
        /// </summary>
        private ConcurrentDictionary<int, TransactionItem> _pendingTransactions = new ConcurrentDictionary<int, TransactionItem>();
        private readonly CancellationTokenSource _backgroundCancel = new CancellationTokenSource();
        /// <summary>
        /// Request-sent and response-received notifications are queued here and raised by the loop
        /// from StartResponseReceivedHandling, so subscribers do not run on the sending or
        /// receiving thread.
        /// </summary>
        private readonly ConcurrentQueue<AlleZoUiEventArgs> _pendingUiEvents = new ConcurrentQueue<AlleZoUiEventArgs>();
        /// <summary>
        /// Serializes TransceiverOnBytesReceived so byte chunks reach the protocol's Add one at a
        /// time and in arrival order.
        /// </summary>
        private readonly object addLock = new object();
        /// <summary>
        /// Lets only one blocking request run at a time, unless RequestAndWaitAsync decides it may
        /// pipeline and skips the lock.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Allows only one of the AwaitEvent, SendAndAwaitEvent and SetRawAttributeAndAwaitEvent
        /// operations at a time, because they all share the _awaited* fields and the cancellation
        /// source below.
        /// </summary>
        private readonly SemaphoreSlim _awaitRalretraEventLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Blocking requests waiting for a reply, keyed by GetRalretraElementId. Entries are added
        /// by CreateRequestContext and removed when the context is disposed, through
        /// RemoveRequestContext.
        /// </summary>
        private readonly ConcurrentDictionary<string, RequestContext> _outstandingRequests = new ConcurrentDictionary<string, RequestContext>();
        private readonly NativeAttributesHandler _nativeAttributesHandler;
        private IConfigurationHandler _configurationHandler;
        private ILoginHandler _loginHandler;
        /// <summary>
        /// Used as a signal, not for cancellation: TryHandleAwaitedEvent cancels it when a matching
        /// event arrives, which ends the Task.Delay the awaiting method is blocked on.
        /// </summary>
        private CancellationTokenSource _awaitEventCancellationTokenSource;
        private IProtocol _protocol;
        /// <summary>
        /// Token source for the synchronous Open. ForceCloseOpenAttempt cancels it and replaces it,
        /// which happens in both Init and Close.
        /// </summary>
        private CancellationTokenSource _closeDeviceSource;
        private ProtocolCreator _protocolCreator;
        private Task _handleQueueTask;
        private Task _handleEventCacheQueueTask;
        /// <summary>
        /// Every protocol event is enqueued here by the receive path and handled in order by the
        /// task from CreateHandleQueueTask.
        /// </summary>
        private ConcurrentQueue<ProtocolEventArgs> _eventQueue;
        /// <summary>
        /// Exists only while the event cache is enabled; it holds events for the AwaitEvent methods
        /// to match against.
        /// </summary>
        private EventCacheQueue<ProtocolEventArgs> _eventCacheQueue;
        private CancellationTokenSource _eventQueueCancel;
        private CancellationTokenSource _eventCacheQueueCancel;
        /// <summary>
        /// Each enqueued event releases this once, waking the queue loop. The initial count of 1
        /// makes the first wait return immediately.
        /// </summary>
        private SemaphoreSlim _eventQueueSignal = new SemaphoreSlim(1);
        /// <summary>
        /// Released by AwaitEventAsync and SendAndAwaitEventAsync to wake the cache loop so it
        /// starts polling for the awaited event.
        /// </summary>
        private SemaphoreSlim _eventCacheQueueSignal = new SemaphoreSlim(1);
        private bool _isDisposed;
        private bool _autoDetectConnectedLocked;
        /// <summary>
        /// Non-null only while an await operation is in progress; "*" matches any event name.
        /// </summary>
        private string _awaitedEventName;
        /// <summary>
        /// When null, events from any node match; otherwise the event's node id must be equal to
        /// it.
        /// </summary>
        private uint? _awaitedEventLinkId;
        /// <summary>
        /// Written by TryHandleAwaitedEvent just before it cancels the await token, then read by
        /// the awaiting method in its catch block.
        /// </summary>
        private RalretraElement _awaitedEventElement;
        /// <summary>
        /// Guards OpenAsync against overlapping calls unless
        /// JalveLorFeature.AllowMultipleCallsToOpenAsync is set.
        /// </summary>
        private bool _isOpening;
        /// <summary>
        /// Decides whether TryHandleAwaitedEvent runs on the event queue loop or on the cache loop.
        /// </summary>
        private bool _useEventCache;
        private AlleZoConnectionStatus _connectionStatus = AlleZoConnectionStatus.NotConnected;
        /// <summary>
        /// Cancelled by SerialIoOnDisconnected, which stops a discovery running inside
        /// TryConnectAsync; a new one is created for each discovery.
        /// </summary>
        private CancellationTokenSource _discoverAndConnectCancellation;

        /// <summary>
        /// Class for communicating with a allezo
        /// </summary>
        /// <param name="loginHandler"></param>
        /// <param name="configurationHandler"></param>
        /// <param name="logger"></param>
        public AlleZo(ILoginHandler loginHandler, IConfigurationHandler configurationHandler, Logger logger = null)
            : this(null, loginHandler, configurationHandler, null, logger)
        {
        }

        /// <summary>
        /// Class for communicating with a allezo
        /// </summary>
        /// <param name="socketServer"></param>
        /// <param name="loginHandler"></param>
        /// <param name="configurationHandler"></param>
        /// <param name="logger"></param>
        /// <param name="parser"></param>
        public AlleZo(
            ISocketServer socketServer,
            ILoginHandler loginHandler,
            IConfigurationHandler configurationHandler,
            IAutoDetectConnected autoDetectConnected = null,
            Logger logger = null,
            IParser parser = null)
        {
            // Falls back to a logger named after this class when none is injected.
            _logger = logger ?? LogManager.GetCurrentClassLogger();
            _socketServer = socketServer;
            _loginHandler = loginHandler;
            _configurationHandler = configurationHandler;

            // The socket server is optional; the short constructor passes null, so no client
            // connect or disconnect events are forwarded in that case.
            if (_socketServer != null)
            {
                _socketServer.ClientConnected += SocketServerOnClientConnected;
                _socketServer.ClientDisconnected += SocketServerOnClientDisconnected;
            }

            // A Parser is created when none is injected; Init later calls Initialize on it only if
            // it is that concrete type.
            _parser = parser ?? new Parser();
            _parser.ParseCompleted += ParserOnParseCompleted;
            _parser.ParseFailed += ParserOnParseFailed;

            // Automatic discovery is turned off because TryConnectAsync calls
            // DiscoverAndConnectAsync itself after the protocol has been initialized.
            _linkHost = new LinkHost(this, this, _parser)
            {
                AutoDiscoverOnConnect = false
            };

            // Runs after _parser is assigned, because the default AutoDetectConnected receives the
            // parser.
            SetupAutodetect(autoDetectConnected);

            // Receives the Parser property, which derived classes may override.
            _nativeAttributesHandler = new NativeAttributesHandler(this, this.Parser);
            // The UI notification loop starts here and keeps running until Dispose cancels
            // _backgroundCancel.
            StartResponseReceivedHandling();
        }

        /// <summary>
        /// All events here are raised on the thread that causes them, except ResponseReceived,
        /// AnyResponseReceived, RequestSentElement and RequestSent, which come from the background
        /// notification loop.
        /// </summary>
        public event EventHandler<ILinkable> LinkChanged;
        public event EventHandler<ResponseNotOkArgs> ResponseNotOkReceived;
        public event EventHandler<string> RalretraDefinitionMissing;
        public event EventHandler<string> SendFailed;
        public event EventHandler<ResponseTimedOutArgs> ResponseTimedOut;
        public event EventHandler<AlleZoConnectionStatus> ConnectionStatusChanged;
        public event EventHandler<ResponseReceivedEventArgs> ResponseReceived;
        public event EventHandler<RalretraElement> RequestSentElement;
        public event EventHandler<string> RequestSent;
        public event EventHandler<string> RalretraDefinitionLoaded;
        public event EventHandler<ProtocolEventArgs> AlleZoEventReceived;
        public event EventHandler<ProtocolEventArgs> AlleZoRequestReceived;
        public event EventHandler<bool> AutoDetectChanged;
        public event EventHandler<string> ClientConnected;
        public event EventHandler<string> ClientDisconnected;
        public event EventHandler<IProtocol> ProtocolChanged;
        public event EventHandler<ProtocolLogEventArgs> AlleZoLogEventReceived;
        public event EventHandler<ResponseReceivedEventArgs> AnyResponseReceived;

        /// <summary>
        /// Handlers added through the IAlleZo interface event are not stored, so they are never
        /// invoked; the public ResponseReceived event with ResponseReceivedEventArgs is the one
        /// that is raised.
        /// </summary>
        event EventHandler<RalretraResponseEventArgs> IAlleZo.ResponseReceived
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Setting this moves the six protocol handlers from the old instance to the new one and
        /// then raises ProtocolChanged, also when the new value is null.
        /// </summary>
        public IProtocol Protocol
        {
            get
            {
                return _protocol;
            }

            private set
            {
                // Assigning the same instance again does nothing, which avoids subscribing the
                // handlers twice and raising ProtocolChanged without a change.
                if (_protocol == value) return;

                // Detaching first means a replaced protocol can no longer deliver responses or
                // events into this instance.
                if (_protocol != null)
                {
                    _protocol.HandleResponse -= ProtocolOnHandleResponse;
                    _protocol.HandleResponseNotOk -= ProtocolOnHandleResponseNotOk;
                    _protocol.HandleEvent -= ProtocolOnHandleEvent;
                    _protocol.HandleCustomSettings -= ProtocolOnHandleCustomSettings;
                    _protocol.SendMessageRequested -= ProtocolOnSendMessageRequested;
                    _protocol.HandleLogEvent -= ProtocolOnHandleLogEvent;
                }

                _protocol = value;

                if (value != null)
                {
                    _protocol.HandleResponse += ProtocolOnHandleResponse;
                    _protocol.HandleResponseNotOk += ProtocolOnHandleResponseNotOk;
                    _protocol.HandleEvent += ProtocolOnHandleEvent;
                    _protocol.HandleCustomSettings += ProtocolOnHandleCustomSettings;
                    _protocol.SendMessageRequested += ProtocolOnSendMessageRequested;
                    _protocol.HandleLogEvent += ProtocolOnHandleLogEvent;
                }

                // Raised even for null, which is what Dispose produces.
                FireProtocolChanged(value);
            }
        }

        public ISerialIO SerialIo { get; private set; }

        public ISerialComPort SerialComPort { get; private set; }

        public virtual IParser Parser => _parser;

        public ILinkHost LinkHost => _linkHost;

        /// <summary>
        /// The setter only acts when the value changes: it logs, raises ConnectionStatusChanged,
        /// and on NotConnected clears the link host's nodes.
        /// </summary>
        public virtual AlleZoConnectionStatus ConnectionStatus
        {
            get
            {
                return _connectionStatus;
            }

            set
            {
                if (_connectionStatus != value)
                {
                    _logger.Info($"ConnectionStatus changed from: {_connectionStatus} to: {value}");

                    _connectionStatus = value;
                    FireConnectionStatusChanged(value);

                    if (value == AlleZoConnectionStatus.NotConnected)
                    {
                        // Nodes discovered on a previous connection are dropped as soon as the
                        // status falls back to NotConnected.
                        _linkHost.ClearNodes();
                    }
                }
            }
        }

        public string RalretraDefinitionFile { get; private set; }

        public int SocketServerListeningPort { get; private set; }

        public IAutoDetectConnected AutoDetectConnected { get; set; }

        /// <summary>
        /// The setter goes through the non-silent Enable and Disable methods, which do nothing
        /// while LockAutoDetectConnected is in effect, so reading this back may not return the
        /// value just assigned.
        /// </summary>
        public bool UseAutoDetectConnected
        {
            get
            {
                return this.AutoDetectConnected?.Enabled ?? false;
            }

            set
            {
                if (value)
                {
                    EnableAutoDetectConnected();
                }
                else
                {
                    DisableAutoDetectConnected();
                }
            }
        }

        public uint LoginAdvancedKey { get; private set; }

        public DeviceState DeviceInfo { get; private set; }

        public ILinkable Link => _protocol as ILinkable;

        public string ModelName => _parser?.LoadedModel?.Version;

        /// <summary>
        /// Needs SerialIo to be set, so it is only usable between Init and Dispose.
        /// </summary>
        public string ConnectionString => SerialIo.ToString();

        public ProtocolCreator ProtocolFactory { get; private set; }

        /// <summary>
        /// Resolves to 0 when there is no link host or no default node; Send treats a link id of 0
        /// as "use the default link".
        /// </summary>
        private uint DefaultLink => LinkHost?.DefaultNode?.Id ?? 0;

        /// <summary>
        /// The string indexer uses the DefaultResponseTimeout
        /// </summary>
        /// <param name="key"></param>
        public RalretraElement this[string key] => Send(key, DefaultResponseTimeout);

        /// <summary>
        /// Must be called after firmware has been updated
        /// </summary>
        public void FirmwareUpdateDidEnd() => Protocol?.FirmwareUpdateDidEnd();

        /// <summary>
        /// Must be called before firmware has been updated
        /// </summary>
        public void FirmwareUpdateWillBegin() => Protocol?.FirmwareUpdateWillBegin();

        /// <summary>
        /// Prepares this instance for a connection: resets status and device info, cancels any
        /// pending synchronous Open, restarts the event queue loop, optionally starts the socket
        /// server and attaches to the given transports. Call it before Open or OpenAsync.
        /// </summary>
        public void Init(
            ISerialIO serialIo,
            ISerialComPort serialComPort,
            bool useSocketServer = false,
            uint loginAdvancedKey = 0,
            int listeningPort = 11032)
        {
            _logger.Info("AlleZo init");

            (_parser as Parser)?.Initialize();
            // Going through the property clears the link nodes as well, but only when the status
            // was not already NotConnected.
            ConnectionStatus = AlleZoConnectionStatus.NotConnected;
            DeviceInfo = null;

            // Cancels the token of a synchronous Open still in progress and provides a fresh one
            // for the next Open.
            ForceCloseOpenAttempt();

            // Replaces the event queue and its consumer loop; events still in the old queue are
            // discarded with it.
            CreateHandleQueueTask();

            LoginAdvancedKey = loginAdvancedKey;

            // The socket server only starts when the caller asks for it and one was injected
            // through the constructor.
            if (useSocketServer && _socketServer != null)
            {
                StartSocketServer(listeningPort);
            }

            // Silent, so no AutoDetectChanged notification is raised; it does nothing while
            // auto-detect is locked.
            DisableAutoDetectConnected(true);

            // Handlers are detached from the current SerialIo and SerialComPort in every call and
            // reattached below only to the instances passed in, so calling Init repeatedly does
            // not subscribe twice.
            if (SerialIo != null)
            {
                SerialIo.BytesReceived -= TransceiverOnBytesReceived;
                SerialIo.BytesSent -= TransceiverOnBytesSent;
                SerialIo.ConnectionFailed -= SerialIoOnConnectionFailed;
                SerialIo.Disconnected -= SerialIoOnDisconnected;
            }

            if (SerialComPort != null)
            {
                SerialComPort.PortFailedToOpen -= SerialComPortOnPortFailedToOpen;
                SerialComPort.PortInUse -= SerialComPortOnPortInUse;
                SerialComPort.PortLost -= SerialComPortOnPortLost;
                SerialComPort.SendFailed -= SerialComPortOnSendFailed;
            }

            if (serialIo != null)
            {
                // The previous transport is closed before it is replaced; the previous
                // SerialComPort is not closed here.
                SerialIo?.Close();
                SerialIo = serialIo;
                SerialIo.BytesReceived += TransceiverOnBytesReceived;
                SerialIo.BytesSent += TransceiverOnBytesSent;
                SerialIo.ConnectionFailed += SerialIoOnConnectionFailed;
                SerialIo.Disconnected += SerialIoOnDisconnected;
            }

            if (serialComPort != null)
            {
                SerialComPort = serialComPort;
                SerialComPort.PortFailedToOpen += SerialComPortOnPortFailedToOpen;
                SerialComPort.PortInUse += SerialComPortOnPortInUse;
                SerialComPort.PortLost += SerialComPortOnPortLost;
                SerialComPort.SendFailed += SerialComPortOnSendFailed;
            }
        }

        /// <summary>
        /// Without an injected instance, a default AutoDetectConnected is created and its
        /// AutoDetectChanged is forwarded. An injected instance is restarted with Close followed by
        /// Run, and its AutoDetectChanged is not subscribed.
        /// </summary>
        public void SetupAutodetect(IAutoDetectConnected autoDetectConnected)
        {
            if (autoDetectConnected == null)
            {
                AutoDetectConnected = new AutoDetectConnected(this, _parser);
                this.AutoDetectConnected.AutoDetectChanged += AutoDetectConnectedOnAutoDetectChanged;
            }
            else
            {
                AutoDetectConnected = autoDetectConnected;
                this.AutoDetectConnected.Close();
                this.AutoDetectConnected.Run();
            }
        }

        /// <summary>
        /// Does nothing when linkId already matches the default link. The default node can only be
        /// changed when LinkHost is the concrete LinkHost, and an id that is not in its node list
        /// is logged and ignored.
        /// </summary>
        public void SetDefaultNode(uint linkId)
        {
            if (linkId == DefaultLink)
            {
                return;
            }

            if (LinkHost is LinkHost linkHost)
            {
                var requestedNode = linkHost.Nodes.FirstOrDefault(n => n.Id == linkId);

                if (requestedNode == null)
                {
                    _logger.Warn($"Tried to set node with {nameof(linkId)}={linkId} as default node, but no such node was in the node list");
                    return;
                }

                linkHost.DefaultNode = requestedNode;
            }
        }

        public void SetProtocol(IProtocol protocol)
        {
            Protocol = protocol;
        }

        /// <summary>
        /// Callback variant on the default link; see the overload below.
        /// </summary>
        public virtual int Send(string message, Action<RalretraElement> receivedAction)
        {
            return Send(message, receivedAction, DefaultLink);
        }

        /// <summary>
        /// Sends without blocking: the callback runs later on the receive path, through
        /// HandledByTransaction, when a response with the same transaction id arrives. It returns
        /// the transaction id, or -1 when the message could not be parsed.
        /// </summary>
        public virtual int Send(string message, Action<RalretraElement> receivedAction, uint linkId, RalretraModel model = null)
        {
            // Timeout 0 marks the element as fire-and-forget; the reply is routed by transaction
            // id rather than by a waiting RequestContext.
            var ralretraElement = CreateRequestElement(message, model, false, linkId == 0 ? DefaultLink : linkId, 0);

            if (ralretraElement is NoRalretraElement)
            {
                _logger.Warn("Failed to create ralretra element for message: " + message);
                return -1;
            }

            var protocolMessageByteArray = this.Protocol.RalretraElementToByteArray(ralretraElement, out var transactionId);
            ralretraElement.TransactionId = transactionId;

            // Only a positive transaction id registers the callback; otherwise receivedAction is
            // never invoked and the returned id is 0 or negative.
            if (transactionId > 0) _pendingTransactions[transactionId] = new TransactionItem(transactionId, receivedAction, ralretraElement);
            else _logger.Warn("Got no transaction id for command: " + message);

            _logger.Trace("Send: " + ralretraElement.ToStringWithParams);

            var byteArray = protocolMessageByteArray.ToArray();

            // Goes straight to the transport, without taking _sendLock and without an entry in
            // _outstandingRequests.
            SerialIo.Send(byteArray);
            ralretraElement.Sent = byteArray;

            return ralretraElement.TransactionId;
        }

        /// <summary>
        /// Convenience overload that calls the main SendAsync with sendAsResponse set to false.
        /// </summary>
        public virtual Task<RalretraElement> SendAsync(
            string message,
            CancellationToken cancel,
            int timeoutMs = DefaultResponseTimeout,
            bool silent = false,
            RalretraModel model = null,
            uint? linkId = null)
        {
            return SendAsync(message, cancel, false, timeoutMs, silent, model, linkId);
        }

        /// <summary>
        /// Request data from the AlleZo
        /// </summary>
        /// <param name="filter">The parameter to request data from the AlleZo</param>
        /// <param name="attributeMode">Specify the attribute mode, All = cached or alive, Live = only live, Cached = only cached</param>
        /// <returns>JSON string containing all the requested data.</returns>
        public string GetAttributes(string filter, AttributeMode attributeMode = AttributeMode.All)
        {
            // Blocks the calling thread until the attribute request completes and returns the
            // attributes as JSON in the V1 format.
            return AttributeManager.GetAsJsonAsync(filter, new PassThroughSendHelper(this), GetNativeAttributesHandler(), _parser.LoadedModel, attributeMode, AttributeJsonFormat.V1).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Request data from the AlleZo
        /// </summary>
        /// <param name="filter">The parameter to request data from the AlleZo</param>
        /// <param name="timeout">Timeout to wait after sending the command</param>
        /// <param name="silent">Request data without updating the UI</param>
        /// <returns>NativeAttributeGetResult containing all the requested data or early exit with FailureReason, hexadecimal strings for binary data.</returns>
        [Obsolete("Use other GetAttributes-overload instead")]
        public NativeAttributeGetResult GetAttributes(string filter, int timeout, bool silent)
        {
            _logger.Info("Using legacy implementation of GetAttributes");
            // Timeout and silent are passed through, and both raw-data flags are false.
            return _nativeAttributesHandler.GetAsync(filter, CancellationToken.None, timeout, silent, false, false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Request data unchanged from the robot.
        /// </summary>
        /// <param name="filter">Attribute names to request separated with space (e.g. "MOR PRS").</param>
        /// <param name="includeRaw">Include all requested attributes as raw in the returned result.</param>
        /// <param name="timeout">Not used, the default response timeout is always applied</param>
        /// <param name="silent">Not used</param>
        /// <returns>Returns all requested attributes as a NativeAttributeGetResult object. Also available in JSON format in property ´ResponseJson´</returns>
        [Obsolete("Use other GetAttributes-overload instead")]
        public NativeAttributeGetResult GetAttributes(string filter, bool includeRaw, int timeout = DefaultResponseTimeout, bool silent = false)
        {
            _logger.Info("Using legacy implementation of GetAttributes");
            return _nativeAttributesHandler.GetAsync(filter, CancellationToken.None, DefaultResponseTimeout, false, includeRaw, includeRaw).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Send data to the robot
        /// </summary>
        /// <param name="jsonAttributes"></param>
        /// <param name="attributeMode">Specify the attribute mode, All = cached or alive, Live = only live, Cached = only cached</param>
        public bool SetAttributes(string jsonAttributes, AttributeMode attributeMode = AttributeMode.All, NativeAttributesSetMethod setMethod = NativeAttributesSetMethod.Set)
        {
            // Blocks until all attributes in the JSON are written, returning the manager's overall
            // success flag.
            return AttributeManager.SetJsonAsync(jsonAttributes, new PassThroughSendHelper(this), GetNativeAttributesHandler(), _parser.LoadedModel, attributeMode, setMethod).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Request binary data from AlleZo
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        [Obsolete("Legacy method, use GetAttributes instead")]
        public NativeAttributeBinaryResult GetRawAttribute(string filter, int timeoutMs = DefaultResponseTimeout, bool silent = false, RalretraModel model = null)
        {
            _logger.Info("Using legacy method: GetRawAttribute");
            // Blocks on the handler's async call; the model argument is not forwarded.
            return _nativeAttributesHandler.GetRawAsync(filter, CancellationToken.None, timeoutMs, silent).GetAwaiter().GetResult();
        }

        [Obsolete(LegacyScriptMethodWarning)]
        public ChecksumResult GetRawAttributeChecksum(string filter, int timeoutMs = DefaultResponseTimeout, bool silent = false)
        {
            _logger.Info("Using legacy method GetRawAttributeChecksum");
            // Blocks on the handler's async checksum request with the given timeout and silent
            // flag.
            return _nativeAttributesHandler.GetRawChecksumAsync(filter, CancellationToken.None, timeoutMs, silent).GetAwaiter().GetResult();
        }

        [Obsolete(LegacyScriptMethodWarning)]
        public NativeAttributeSetResult SetRawAttribute(string filter, byte[] data, int timeoutMs = DefaultResponseTimeout, bool silent = false, RalretraModel model = null)
        {
            _logger.Info("Using legacy method SetRawAttribute");
            // Writes the bytes through SetRawAsync, which receives
            // NativeAttributesHandler.DefaultMaxCmdLength as its maximum command length.
            return _nativeAttributesHandler.SetRawAsync(filter, data, CancellationToken.None, timeoutMs, silent, NativeAttributesHandler.DefaultMaxCmdLength).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Prefers the loaded model's version, then the file name of the definition path, and
        /// returns an empty string when neither is set.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrWhiteSpace(ModelName))
            {
                return ModelName;
            }

            if (string.IsNullOrWhiteSpace(RalretraDefinitionFile))
            {
                return string.Empty;
            }

             return Path.GetFileName(RalretraDefinitionFile);
        }

        /// <summary>
        /// Set up a cache for arriving events
        /// </summary>
        public void EnableEventCache()
        {
            // The cache queue and its loop are created before the flag is set, so
            // ProtocolOnHandleEvent never sees the flag set while _eventCacheQueue is still null.
            if (_useEventCache)
            {
                _logger.Warn("Event cache is already enabled.");
                return;
            }

            CreateHandleEventCacheQueue();
            _useEventCache = true;
        }

        /// <summary>
        /// Bypasses the event cache handling, the events are instead sent manually with a lock
        /// </summary>
        public void DisableEventCache()
        {
            if (!_useEventCache)
            {
                _logger.Warn("Event cache is already disabled.");
                return;
            }

            // The flag is cleared before DisposeEventCache sets the queue to null, for the same
            // reason as in EnableEventCache.
            _useEventCache = false;
            DisposeEventCache();
        }

        /// <summary>
        /// Returns false whenever no model is loaded; otherwise the parser checks the message
        /// against the loaded model.
        /// </summary>
        public bool CanExecute(string message, bool validateParameters = false)
        {
            return _parser.LoadedModel != null && _parser.CanExecute(message, _parser.LoadedModel, validateParameters);
        }

        /// <summary>
        /// Sends once and waits for the reply. If that times out while
        /// JalveLorFeature.AutoReconnectLinkNode is set, the link is non-zero and the status is
        /// Connected, it reconnects the node and sends exactly once more.
        /// </summary>
        public virtual async Task<RalretraElement> SendAsync(string message, CancellationToken cancel, bool sendAsResponse, int timeoutMs = DefaultResponseTimeout, bool silent = false, RalretraModel model = null, uint? linkId = null)
        {
            // A null link id means the default link, which can itself be 0, and 0 rules out the
            // reconnect path below.
            var actualLinkId = linkId ?? DefaultLink;

            var response = await Send();

            // Only a Timeout result triggers a reconnect; Error and other results are returned as
            // they are.
            if (response.ResponseResult == ResponseResult.Timeout && JalveLorFeature.AutoReconnectLinkNode && actualLinkId != 0)
            {
                if (ConnectionStatus != AlleZoConnectionStatus.Connected)
                {
                    _logger.Debug($"Command \"{message}\" timed out once on link {linkId}, skipping reconnect because AlleZo is not connected");
                    return response;
                }

                _logger.Info($"Command \"{message}\" timed out once on link {linkId}, attempting reconnect to node");

                // Casts to the concrete LinkHost. The tuple reports the reconnected node and
                // whether this call started the reconnect.
                var (reconnectedNode, reconnectStarted) = await ((LinkHost)LinkHost).InternalReconnectAsync(actualLinkId, timeoutMs, cancel);

                // A reconnect already started by another caller returns the first timed-out
                // response without retrying.
                if (!reconnectStarted)
                {
                    _logger.Error("Reconnect was ongoing when this command \"" + message + "\" was sent, resulting in a timeout");
                    return response;
                }

                if (reconnectedNode == null)
                {
                    _logger.Error($"Failed to reconnect to node with link: {linkId}");
                    return response;
                }

                // Second and last attempt; a second timeout is logged and returned.
                response = await Send();

                if (response.ResponseResult == ResponseResult.Timeout)
                {
                    _logger.Error($"Command \"{message}\" timed out again, despite reconnecting to the node {actualLinkId}");
                }
            }

            return response;

            Task<RalretraElement> Send()
            {
                // Runs on the thread pool because RequestAndWaitAsync blocks on a wait handle.
                // Exceptions are turned into NoRalretraElement, so callers see a failed element, not a
                // fault. Cancelling before start still throws.
                return Task.Run(async () =>
                {
                    try
                    {
                        // The request element, the response or a NoRalretraElement comes back
                        // here; raising the response notification is left to this wrapper.
                        var response = await RequestAndWaitAsync(message, actualLinkId, cancel, timeoutMs, silent, model).ConfigureAwait(false);

                        // Empty results, such as a failure to enter the send lock, produce no
                        // ResponseReceived notification.
                        if (!response.IsEmpty)
                        {
                            FireResponseReceived(null, response, silent);
                        }

                        return response;
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        return new NoRalretraElement();
                    }
                }, cancel);
            }
        }

        /// <summary>
        /// Encodes the element as a response with Timeout 0 and sends it without registering a
        /// context or waiting. The element passed in is modified in place, and the transaction id
        /// from the encoder is not used.
        /// </summary>
        public async Task SendAsResponseAsync(RalretraElement element, CancellationToken cancellationToken)
        {
            if (element is NoRalretraElement) throw new JalveLorArgumentException($"{nameof(element)} cannot be of type {nameof(NoRalretraElement)}", nameof(element));

            element.Timeout = 0;
            element.EncodeAsType = RalretraElementType.Response;

            var sendBytes = Protocol.RalretraElementToByteArray(element, out var transactionId);
            await SerialIo.SendAsync(sendBytes, cancellationToken);
        }

        /// <summary>
        /// Blocks the caller on SendAsync without a cancellation token and on the default link.
        /// </summary>
        public virtual RalretraElement Send(string message, int timeoutMs = DefaultResponseTimeout, bool silent = false, RalretraModel model = null)
        {
            return SendAsync(message, CancellationToken.None, timeoutMs, silent, model).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Wait for an event to arrive
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="timeoutMs"></param>
        public RalretraElement AwaitEvent(string eventName, int timeoutMs, bool clearEventCacheQueue = false)
        {
            // Blocks the caller on AwaitEventAsync without a cancellation token.
            return AwaitEventAsync(eventName, timeoutMs, CancellationToken.None, clearEventCacheQueue).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Awaits an event asynchronously
        /// </summary>
        /// <param name="eventName">The name of the event to await (e.g., "ALARM")</param>
        /// <param name="timeoutMs">Maximum time in milliseconds to wait for the event</param>
        /// <param name="cancellationToken">Token to cancel the operation</param>
        /// <param name="clearEventCacheQueue">Whether to clear the event queue before waiting</param>
        /// <returns>The received event as a RalretraElement, or a timeout element if the event was not received within the timeout period</returns>
        public async Task<RalretraElement> AwaitEventAsync(string eventName, int timeoutMs, CancellationToken cancellationToken, bool clearEventCacheQueue = false)
        {
            // Sets the awaited name, wakes the cache loop and sleeps for up to timeoutMs; a
            // matching event cancels the sleep early through _awaitEventCancellationTokenSource.
            // With no match, the initial element with ResponseResult Timeout is returned.
            _logger.Trace("AwaitEventAsync");

            RalretraElement eventElement = new NoRalretraElement { ResponseResult = ResponseResult.Timeout };
            var canEnter = false;

            try
            {
                // Waits for the await lock indefinitely; only the token ends the wait, and then
                // canEnter stays false and the Timeout element is returned.
                canEnter = await _awaitRalretraEventLock.WaitAsync(-1, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException oce)
            {
                _logger.Error(oce);
            }

            if (canEnter)
            {
                try
                {
                    // Clearing only has an effect while the event cache is enabled; otherwise a
                    // warning is logged.
                    if (clearEventCacheQueue) TryClearEventQueue();

                    // The name is assigned last because TryHandleAwaitedEvent ignores events while
                    // it is null, so the element, link filter and token source are ready before
                    // matching can start.
                    _awaitedEventElement = null;
                    _awaitedEventLinkId = null;
                    _awaitEventCancellationTokenSource = new CancellationTokenSource();
                    _awaitedEventName = eventName;

                    // Each call adds one count to the signal, waking the cache loop so it polls
                    // _eventCacheQueue while the name is set. With the cache disabled the count
                    // only accumulates.
                    _eventCacheQueueSignal.Release();

                    try
                    {
                        // The caller's cancellation token only affects entering the lock; this
                        // delay is ended by a matching event or by the timeout.
                        await Task.Delay(timeoutMs, _awaitEventCancellationTokenSource.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        //handle the event
                        if (_awaitedEventElement != null)
                        {
                            eventElement = _awaitedEventElement;
                        }
                    }
                }
                finally
                {
                    // Clearing the name first stops further matches before the lock is released
                    // for the next awaiting caller.
                    _awaitedEventName = null;
                    _awaitRalretraEventLock.Release();
                    _awaitEventCancellationTokenSource.Dispose();
                }
            }
            else
            {
                _logger.Error("Could not enter SemaphoreSlim _awaitRalretraEventLock");
            }

            return eventElement;
        }

        /// <summary>
        /// Blocks the caller on SendAndAwaitEventAsync on the default link without a cancellation
        /// token.
        /// </summary>
        public RalretraElement SendAndAwaitEvent(string message, string eventName, int timeoutMs, bool clearEventCacheQueue = false)
        {
            return SendAndAwaitEventAsync(message, eventName, timeoutMs, CancellationToken.None, null, clearEventCacheQueue).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Send a command and wait for an event to arrive.
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <param name="eventName">The name of the event to await</param>
        /// <param name="timeoutMs">Timeout in milliseconds to wait for the event</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <param name="linkId">Id for the link node</param>
        /// <param name="clearEventCacheQueue">When set to true the event queue will first be cleared, resulting in only the events received after the message is sent immediately to be added in the queue</param>
        /// <returns>The awaited event or timeout event response result</returns>

        public async Task<RalretraElement> SendAndAwaitEventAsync(string message, string eventName, int timeoutMs, CancellationToken cancellationToken, uint? linkId = null, bool clearEventCacheQueue = false)
        {
            // Arms the await state before sending, so an event that arrives before the command's
            // own response is still caught. timeoutMs is used for both the response wait and the
            // event wait, so a call with 1000 can take about 2000 ms, plus a retry if SendAsync
            // reconnects.
            _logger.Trace("SendAndAwaitEventAsync");

            RalretraElement eventElement = new NoRalretraElement { ResponseResult = ResponseResult.Timeout };
            var canEnter = false;

            try
            {
                canEnter = await _awaitRalretraEventLock.WaitAsync(-1, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException oce)
            {
                _logger.Error(oce);
            }

            if (canEnter)
            {
                try
                {
                    if (clearEventCacheQueue)
                    {
                        TryClearEventQueue();
                    }

                    _awaitedEventElement = null;
                    // A null link id lets events from any node match.
                    _awaitedEventLinkId = linkId;
                    _awaitEventCancellationTokenSource = new CancellationTokenSource();
                    _awaitedEventName = eventName;

                    _eventCacheQueueSignal.Release();

                    RalretraModel model = null;

                    // For a link other than the default, the command is parsed against the model
                    // of that node.
                    if (_awaitedEventLinkId.HasValue && _awaitedEventLinkId != DefaultLink)
                    {
                        model = LinkHost.Nodes.FirstOrDefault(n => n.Id == _awaitedEventLinkId.Value)?.Model;
                    }

                    var res = await SendAsync(message, cancellationToken, timeoutMs, false, model, linkId);
                    // Any result other than Ok is returned in place of an event, even if the event
                    // has already been captured.
                    if (res.ResponseResult == ResponseResult.Ok)
                    {
                        try
                        {
                            // If the event matched while the response was pending, the token is
                            // already cancelled, so this delay throws at once and the captured
                            // event is returned.
                            await Task.Delay(timeoutMs, _awaitEventCancellationTokenSource.Token);
                        }
                        catch (TaskCanceledException)
                        {
                            //handle the event
                            if (_awaitedEventElement != null)
                            {
                                eventElement = _awaitedEventElement;
                            }
                        }
                    }
                    else
                    {
                        return res;
                    }
                }
                finally
                {
                    _awaitedEventName = null;
                    _awaitRalretraEventLock.Release();
                    _awaitEventCancellationTokenSource.Dispose();
                }
            }
            else
            {
                _logger.Error("Could not enter SemaphoreSlim _awaitRalretraEventLock");
            }

            return eventElement;
        }

        /// <summary>
        /// Blocks the caller on SetRawAttributeAndAwaitEventAsync with no token and no link filter.
        /// </summary>
        public RalretraElement SetRawAttributeAndAwaitEvent(string filter, byte[] data, string eventName, int timeoutMs = DefaultResponseTimeout, bool silent = false)
        {
            return SetRawAttributeAndAwaitEventAsync(filter, data, eventName, timeoutMs, silent).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Set a number of bytes onto the controller and wait for an event to be received.
        /// Typically this method will be used to initiate a firmware update.
        /// </summary>
        /// <param name="filter">The attribute to send the bytes to</param>
        /// <param name="data">The data</param>
        /// <param name="eventName">The event to receive</param>
        /// <param name="timeoutMs">The time to wait for the event in milliseconds</param>
        /// <param name="silent">Goes through the protocol or if true it will bypass the protocol and send the byte array directly</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <param name="linkId">Id for the link node</param>
        /// <returns>The received event or timeout event response result</returns>
        public async Task<RalretraElement> SetRawAttributeAndAwaitEventAsync(string filter, byte[] data, string eventName, int timeoutMs = DefaultResponseTimeout, bool silent = false, CancellationToken? cancellationToken = default, uint? linkId = null)
        {
            // Works like SendAndAwaitEventAsync but writes raw bytes through the attributes
            // handler. It neither clears the cache queue nor releases the cache loop's signal.
            _logger.Trace("SetRawAttributeAndAwaitEventAsync");

            // A null token means CancellationToken.None.
            var cancelToken = cancellationToken ?? CancellationToken.None;
            RalretraElement eventElement = new NoRalretraElement { ResponseResult = ResponseResult.Timeout };
            var canEnter = false;

            try
            {
                canEnter = await _awaitRalretraEventLock.WaitAsync(-1, cancelToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException oce)
            {
                _logger.Error(oce);
            }

            if (canEnter)
            {
                try
                {
                    _awaitedEventElement = null;
                    _awaitedEventLinkId = linkId;
                    _awaitEventCancellationTokenSource = new CancellationTokenSource();
                    _awaitedEventName = eventName;

                    // DefaultMaxCmdLength is passed through to SetRawAsync, just as SetRawAttribute
                    // does.
                    var response = await _nativeAttributesHandler.SetRawAsync(filter, data, cancelToken, timeoutMs, silent, NativeAttributesHandler.DefaultMaxCmdLength);
                    // Only a successful write starts the event wait; a failed write returns a new
                    // element whose ResponseResult is Error.
                    if (response.Success)
                    {
                        try
                        {
                            await Task.Delay(timeoutMs, _awaitEventCancellationTokenSource.Token);
                        }
                        catch (TaskCanceledException)
                        {
                            //handle the event
                            if (_awaitedEventElement != null)
                            {
                                eventElement = _awaitedEventElement;
                            }
                        }
                    }
                    else
                    {
                        return new RalretraElement
                        {
                            ResponseResult = ResponseResult.Error
                        };
                    }
                }
                finally
                {
                    _awaitedEventName = null;
                    _awaitRalretraEventLock.Release();
                    _awaitEventCancellationTokenSource.Dispose();
                }
            }
            else
            {
                _logger.Error("Could not enter SemaphoreSlim _awaitRalretraEventLock");
            }

            return eventElement;
        }

        /// <summary>
        /// Blocks until OpenAsync finishes, using the token from Init or Close, so a later Init or
        /// Close cancels it. Without an argument it reuses the factory from the last completed
        /// open.
        /// </summary>
        public AlleZoConnectionStatus Open(ProtocolCreator protocolFactory = null)
        {
            var openTask = OpenAsync(protocolFactory ?? _protocolCreator, _closeDeviceSource.Token);
            openTask.Wait();
            return openTask.Result;
        }

        /// <summary>
        /// Opens without a node connect filter.
        /// </summary>
        public virtual async Task<AlleZoConnectionStatus> OpenAsync(ProtocolCreator protocolFactory, CancellationToken cancel = default)
        {
            return await OpenAsync(protocolFactory, cancel, null);
        }

        /// <summary>
        /// Reuses the protocol factory from the last completed open.
        /// </summary>
        public async Task<AlleZoConnectionStatus> OpenAsync(CancellationToken cancel)
        {
            return await OpenAsync(_protocolCreator, cancel);
        }

        /// <summary>
        /// Open a AlleZo, call Setup or Setup on the listen port first to specify what device the AlleZo object belongs to.
        /// </summary>
        /// <param name="protocolFactory"></param>
        /// <param name="cancel"></param>
        /// <returns></returns>
        public virtual async Task<AlleZoConnectionStatus> OpenAsync(ProtocolCreator protocolFactory, CancellationToken cancel, INodeConnectFilter nodeConnectFilter)
        {
            // Opens the transport, retrying every 500 ms, creates a new protocol, runs protocol
            // init and discovery, and stores the resulting status. Auto-detect is disabled while
            // this runs and is enabled and started again in every outcome.
            _logger.Trace("OpenAsync");

            // The _isOpening flag is the only guard against overlapping opens.
            if (_isOpening && !JalveLorFeature.AllowMultipleCallsToOpenAsync)
            {
                throw new JalveLorException("Cannot call OpenAsync more than once at the same time");
            }

            _isOpening = true;
            // ProtocolFactory is set at once, but _protocolCreator is only updated after a connect
            // attempt returns.
            ProtocolFactory = protocolFactory;
            DisableAutoDetectConnected(true);
            // Must be cleared before TryConnectAsync, which returns at once while IsClosed is
            // true.
            IsClosed = false;

            try
            {
                DeviceInfo = null;
                ConnectionStatus = AlleZoConnectionStatus.Pending;

                //open COM port and wait until it is connected
                while (!await SerialIo.OpenAsync(cancel).ConfigureAwait(false) && !cancel.IsCancellationRequested)
                {
                    // A cancelled delay throws TaskCanceledException, which the handler below
                    // turns into NotConnected.
                    await Task.Delay(500, cancel).ConfigureAwait(false);
                }

                // Also reached when the loop ended because cancellation was requested;
                // StartCommunicationAsync then returns false and the status becomes
                // FailedProtocolInit.
                Protocol = protocolFactory.Create(_parser);
                var status = await TryConnectAsync(cancel, nodeConnectFilter).ConfigureAwait(false);

                //in case we failed due to whatever reason
                ConnectionStatus = status;
                // Remembered for Open without an argument, ReconnectAsync and
                // GetDeviceIdentifiersAsync.
                _protocolCreator = protocolFactory;
            }
            catch (TaskCanceledException)
            {
                _logger.Error("OpenAsync was cancelled.");
                ConnectionStatus = AlleZoConnectionStatus.NotConnected;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                ConnectionStatus = AlleZoConnectionStatus.NotConnected;
            }
            finally
            {
                // Auto-detect is enabled silently, and not at all while locked, but Run is called
                // in every outcome.
                _isOpening = false;
                EnableAutoDetectConnected(true);
                AutoDetectConnected.Run();
            }

            return ConnectionStatus;
        }

        /// <summary>
        /// Exceptions from Close are ignored. If no open has reached the end of TryConnectAsync,
        /// _protocolCreator is null, the Create call inside OpenAsync throws, and the result is
        /// NotConnected.
        /// </summary>
        public async Task ReconnectAsync(CancellationToken cancel)
        {
            try
            {
                Close();
            }
            catch (Exception) {}

            await OpenAsync(_protocolCreator, cancel).ConfigureAwait(false);
        }

        /// <summary>
        /// Closes the connection: pending callbacks are dropped, blocked requests are woken as
        /// timeouts, a synchronous Open is cancelled, auto-detect is stopped, every node is closed
        /// and removed, and finally the transport is closed. The status property is not set here.
        /// </summary>
        public void Close()
        {
            IsClosed = true;
            _pendingTransactions.Clear();
            // Wakes each thread blocked in RequestAndWaitAsync; those threads then return a
            // timed-out element or a NoRalretraElement.
            this.TimeoutOutstandingRequests();
            ForceCloseOpenAttempt();

            _logger.Info("Close()");
            DisableAutoDetectConnected();
            AutoDetectConnected.Close();

            // An exception from one node is logged and does not stop the others from being closed.
            foreach (var node in _linkHost.Nodes)
            {
                try
                {
                    node.Close();
                }
                catch (Exception e)
                {
                    _logger.Error($"Failed to properly close node {node}, reason: {e.Message}");
                    _logger.Error(e);
                }
            }

            // Nodes are removed even if closing them failed.
            _linkHost.ClearNodes();

            DeviceInfo = null;
            SerialIo?.Close();
        }

        /// <summary>
        /// Non-silent, so AutoDetectChanged can be raised; has no effect while locked.
        /// </summary>
        public void EnableAutoDetectConnected()
        {
            EnableAutoDetectConnected(false);
        }

        /// <summary>
        /// Non-silent, so AutoDetectChanged can be raised; has no effect while locked.
        /// </summary>
        public void DisableAutoDetectConnected()
        {
            DisableAutoDetectConnected(false);
        }

        /// <summary>
        /// Prevents the AutoDetectConnected from being enabled or disabled
        /// </summary>
        public void LockAutoDetectConnected()
        {
            // While locked, every enable and disable call is ignored, including the ones made by
            // Init, OpenAsync, TryConnectAsync and Close.
            _autoDetectConnectedLocked = true;
            _logger.Info("AutoDetectConnected locked");
        }

        /// <summary>
        /// Allow for the AutoDetectConnected to be enabled
        /// </summary>
        public void UnlockAutoDetectConnected()
        {
            _autoDetectConnectedLocked = false;
            _logger.Info("AutoDetectConnected unlocked");
        }

        /// <summary>
        /// Needs a completed open, because the queryable comes from the stored protocol creator and
        /// the current Protocol.
        /// </summary>
        public async Task<IReadOnlyDictionary<string, string>> GetDeviceIdentifiersAsync(CancellationToken cancel)
        {
            var queryable = _protocolCreator.CreateQueryable(Protocol, this);
            var rawInfo = await queryable.ReadConfigurationAsync(cancel).ConfigureAwait(false);
            return queryable.GetIdentifiers(rawInfo);
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits followed by a space; {0x0A, 0xFF} gives "0A
        /// FF " with a trailing space, an empty array gives "", and null gives "&lt;Empty&gt;".
        /// </summary>
        public string ByteArrayToString(byte[] byteArray)
        {
            if (byteArray == null)
            {
                return "<Empty>";
            }

            var resultString = new StringBuilder(byteArray.Length * 2);
            foreach (byte b in byteArray)
            {
                resultString.AppendFormat("{0:X2} ", b);
            }

            return resultString.ToString();
        }

        /// <summary>
        /// The path is trimmed before being stored and parsed, so a null path throws. A failed load
        /// is logged and reported through RalretraDefinitionMissing.
        /// </summary>
        public void LoadDefinitionFile(string ralretraDefinitionFile)
        {
            _logger.Info("LoadDefinitionFile: " + ralretraDefinitionFile);
            RalretraDefinitionFile = ralretraDefinitionFile.Trim();

            if (!this._parser.LoadRalretraDefinitionFromFile(RalretraDefinitionFile))
            {
                _logger.Error("Failed to load RALRETRA definition from file: " + RalretraDefinitionFile);
                FireRalretraDefinitionMissing("Failed to load RALRETRA definition from file: " + RalretraDefinitionFile);
            }
        }

        #region protected

        /// <summary>
        /// Disable AutoDetectConnected process
        /// </summary>
        public void DisableAutoDetectConnected(bool silent)
        {
            // A locked auto-detect is left unchanged and nothing is logged.
            if (_autoDetectConnectedLocked)
            {
                return;
            }

            AutoDetectConnected?.SetEnabled(false, silent);
            _logger.Info("AutoDetectConnected disabled");
        }

        /// <summary>
        /// Enable AutoDetectConnected process
        /// </summary>
        public void EnableAutoDetectConnected(bool silent)
        {
            // A locked auto-detect is left unchanged and nothing is logged.
            if (_autoDetectConnectedLocked)
            {
                return;
            }

            AutoDetectConnected?.SetEnabled(true, silent);
            _logger.Info("AutoDetectConnected enabled");
        }

        /// <summary>
        /// Maps each known ResponseResult to a fixed text; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string ResponseResultToString(ResponseResult result)
        {
            string resultString;

            switch (result)
            {
                case ResponseResult.Ok:
                    resultString = "Ok";
                    break;
                case ResponseResult.Undefined:
                    resultString = "Failed, reason unknown";
                    break;
                case ResponseResult.Empty:
                    resultString = "Failed, message has no payload (data length = 0).";
                    break;
                case ResponseResult.Timeout:
                    resultString = "Failed, response timed out.";
                    break;
                case ResponseResult.Error:
                    resultString = "Failed, response error.";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }

            return resultString;
        }

        /// <summary>
        /// The login members forward to the injected handler, which Dispose sets to null, so they
        /// cannot be used after disposal.
        /// </summary>
        public bool LoginService() => _loginHandler.LoginService();

        public async Task<bool> LoginServiceAsync()
        {
            return await _loginHandler.LoginServiceAsync();
        }

        public bool LoginAdvanced() => _loginHandler.LoginAdvanced();

        public async Task<bool> LoginAdvancedAsync()
        {
            return await _loginHandler.LoginAdvancedAsync();
        }

        public bool LoginServiceOnNode(INode node) => _loginHandler.LoginServiceOnNode(node);

        public bool LoginAdvancedOnNode(INode node) => _loginHandler.LoginAdvancedOnNode(node);

        /// <summary>
        /// The configuration members forward to the injected handler, which Dispose also sets to
        /// null.
        /// </summary>
        public async Task<bool> ApplyConfigurationAsync(string pncNumber)
        {
            return await _configurationHandler.ApplyConfigurationAsync(pncNumber);
        }

        public bool ApplyConfiguration(string pncNumber) => _configurationHandler.ApplyConfiguration(pncNumber);

        public bool ApplyConfiguration(DeviceConfiguration deviceConfiguration, IStatistics statistics = null) => _configurationHandler.ApplyConfiguration(deviceConfiguration, statistics);

        public bool ApplyConfigurationFromFile(string filePath) => _configurationHandler.ApplyConfigurationFromFile(filePath);

        public bool HasAllExpectedNodes(List<ConfigNode> nodes) => _configurationHandler.HasAllExpectedNodes(nodes);

        public bool ConvertConfigToEmbeddedFormat(string configFile, string embeddedFile) => _configurationHandler.ConvertConfigToEmbeddedFormat(configFile, embeddedFile);

        #endregion

        #region IDisposable

        /// <summary>
        /// A second call returns at once. Blocked requests are woken first, then handlers are
        /// detached, background loops are cancelled, and owned objects are disposed and released.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;

            // Enumerating a ConcurrentDictionary allows removal inside the loop; each context is
            // removed, signalled so a thread blocked in WaitOne continues, and disposed.
            foreach (var (key, context) in _outstandingRequests)
            {
                _outstandingRequests.TryRemove(key, out _);
                context.AutoResetEvent.Set(); //unblock waiting threads
                context.Dispose();
            }

            if (SerialIo != null)
            {
                SerialIo.BytesReceived -= TransceiverOnBytesReceived;
                SerialIo.BytesSent -= TransceiverOnBytesSent;
                SerialIo.ConnectionFailed -= SerialIoOnConnectionFailed;
                SerialIo.Disconnected -= SerialIoOnDisconnected;
                // Handlers are detached before Terminate, so events from the terminating transport
                // are not handled here.
                SerialIo.Terminate();
            }

            SerialIo = null;

            if (_socketServer != null)
            {
                _socketServer.ClientConnected -= SocketServerOnClientConnected;
                _socketServer.ClientDisconnected -= SocketServerOnClientDisconnected;
            }

            if (this.AutoDetectConnected != null)
            {
                this.AutoDetectConnected.AutoDetectChanged -= AutoDetectConnectedOnAutoDetectChanged;
            }

            if (_parser != null)
            {
                _parser.ParseCompleted -= ParserOnParseCompleted;
                _parser.ParseFailed -= ParserOnParseFailed;
                _parser.Dispose();
            }

            // Cancels the event queue loop, a pending synchronous Open and the UI notification
            // loop.
            _eventQueueCancel?.Cancel();
            _closeDeviceSource?.Cancel();
            _backgroundCancel.Cancel();

            // Drops unhandled events; the queue is set to null, so HasQueuedEvents cannot be used
            // afterwards.
            if (_eventQueue != null)
            {
                while (_eventQueue.TryDequeue(out _)) ;
                _eventQueue = null;
            }

            // Task.Run with an async lambda returns a proxy task that reports WaitingForActivation
            // until the lambda finishes, and Task.Dispose throws on a task that has not completed,
            // so disposal is skipped while the loop is still running.
            if (_handleQueueTask != null && _handleQueueTask.Status != TaskStatus.WaitingForActivation)
            {
                _handleQueueTask.Dispose();
            }

            DisposeEventCache();

            _eventQueueSignal.Dispose();
            _eventCacheQueueSignal.Dispose();
            // The link host is closed and released, so every member that uses _linkHost is
            // unusable after this.
            _linkHost.Close();
            _linkHost = null;
            _openSerialWaitHandle?.Dispose();
            _sendLock?.Dispose();
            _eventQueueCancel?.Dispose();
            _closeDeviceSource?.Dispose();
            _backgroundCancel.Dispose();
            _discoverAndConnectCancellation?.Dispose();

            _loginHandler = null;
            _configurationHandler = null;

            // Goes through the setter, which detaches the protocol handlers and raises
            // ProtocolChanged with null.
            Protocol = null;
            _protocolCreator = null;
        }

        #endregion

        #region internal

        /// <summary>
        /// Gives the protocol a way to look up the element registered in _pendingTransactions for a
        /// transaction id. StartCommunicationAsync calls it after protocol init and before the
        /// setup commands are sent.
        /// </summary>
        public void SetupTransactionHandling() => this.Protocol.ElementFromTransactionId(ElementFromTransactionId);

        public NativeAttributesHandler GetNativeAttributesHandler()
        {
            return _nativeAttributesHandler;
        }


        /// <summary>
        /// Needs the queue created by Init; because the background loop drains the queue
        /// continuously, the result is only a snapshot.
        /// </summary>
        public bool HasQueuedEvents() => !_eventQueue.IsEmpty;

        internal IEnumerable<RalretraElement> GetOutstandingRequests() => _outstandingRequests.Values.Select(m => m.Request);

        /// <summary>
        /// Marks each outstanding request as timed out and signals its waiter; the entries
        /// themselves stay until the contexts are disposed.
        /// </summary>
        internal void TimeoutOutstandingRequests()
        {
            // Turn into a list to prevent array modification
            foreach (string key in _outstandingRequests.Keys.ToList())
            {
                if (_outstandingRequests.TryGetValue(key, out var context))
                {
                    HandleResponseTimeout(context);
                }
            }
        }
        #endregion

        #region protected
        /// <summary>
        /// The raw message in the arguments comes from the element's Received bytes.
        /// </summary>
        protected virtual void FireResponseNotOkReceived(string s, RalretraElement element)
        {
            ResponseNotOkReceived?.Invoke(this, new ResponseNotOkArgs { Error = s, Element = element, RawMessage = element.Received });
        }

        protected virtual void FireAlleZoLogEventReceived(ProtocolLogEventArgs e)
        {
            AlleZoLogEventReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Registers the request under its id and returns the context, or null for a null request.
        /// If the id is already taken, the failure is logged and the returned context is not
        /// registered, so replies matched by id go to the existing entry.
        /// </summary>
        protected RequestContext CreateRequestContext(RalretraElement request, CancellationToken cancellationToken)
        {
            var requestId = GetRalretraElementId(request);

            if (requestId == null)
            {
                return null;
            }

            _logger.Trace("Request Id: {0}", requestId);
            // RemoveRequestContext is passed as the callback that disposing the context invokes,
            // which removes the entry again.
            var requestContext = new RequestContext(request, RemoveRequestContext, cancellationToken);

            if (!_outstandingRequests.TryAdd(requestId, requestContext))
            {
                _logger.Error("Failed to add {0} with id={1}", nameof(RequestContext), requestId);
            }

            return requestContext;
        }

        /// <summary>
        /// Parses the string, marks it as a request and chooses its timeout. A non-zero timeout
        /// smaller than the command's MinimumTimeout is raised to it: 300 with a minimum of 2000
        /// gives 2000, 5000 stays 5000, and 0 stays 0 whatever the minimum is.
        /// </summary>
        protected RalretraElement CreateRequestElement(string sendString, RalretraModel model, bool silent, uint linkId, int timeout)
        {
            var requestElement = _parser.StringToRalretraElement(sendString, model, linkId);
            requestElement.Silent = silent;
            requestElement.EncodeAsType = RalretraElementType.Request;

            if (timeout != 0 && requestElement.MinimumTimeout.HasValue && requestElement.MinimumTimeout.Value > timeout)
            {
                _logger.Trace($"{requestElement.FamilyAndCommand}: Picking minimum timeout {requestElement.MinimumTimeout.Value} because it was larger than {timeout}");
                requestElement.Timeout = requestElement.MinimumTimeout.Value;
            }
            else
            {
                requestElement.Timeout = timeout;
            }

            // An unparseable message still gets Silent, EncodeAsType and Timeout set, and is
            // additionally marked Undefined for the callers that check for it.
            if (requestElement is NoRalretraElement)
            {
                _logger.Error("Message to send could not be identified as a RALRETRA element: " + sendString);
                requestElement.ResponseResult = ResponseResult.Undefined;
            }

            return requestElement;
        }

        /// <summary>
        /// Sends one request and blocks a thread-pool thread until the reply, a timeout or a
        /// timeout sweep. It returns the response, the timed-out request element, the request
        /// element itself when the timeout is 0, or a NoRalretraElement on failure.
        /// </summary>
        protected virtual async Task<RalretraElement> RequestAndWaitAsync(string request, uint linkId, CancellationToken cancel, int timeout = DefaultResponseTimeout, bool silent = false, RalretraModel model = null)
        {
            // DefaultResponseTimeout acts as a marker here and is replaced with the configurable
            // ResponseTimeout.
            if (timeout == DefaultResponseTimeout)
            {
                timeout = this.ResponseTimeout;
            }

            var canEnter = false;
            var usingLock = true;

            try
            {
                // Pipelining without the send lock needs the feature flag, an async-enabled
                // protocol and a transport that limits outstanding bytes.
                if (JalveLorFeature.AllowMultipleOutstandingRequests && _protocol is IAsyncProtocol {IsAsyncEnabled: true} && SerialIo is IOutLimitedSerialIO outLimited)
                {
                    var lengthSum = 0;
                    var timeoutSum = 0;

                    // Adds up the sent bytes and timeouts of every registered request; a request
                    // whose bytes have not been stored yet counts as 0 bytes.
                    foreach (var requestContext in _outstandingRequests.Values)
                    {
                        lengthSum += requestContext.Request.Sent?.Length ?? 0;
                        timeoutSum += requestContext.Request.Timeout;
                    }

                    _logger.Trace("Outstanding bytes: {0}, SerialIO max: {1}", lengthSum, outLimited.MaxOutstandingBytes);

                    // The comparison does not include this request's own size: with a limit of 256
                    // and 200 bytes outstanding, the lock is skipped however large this request
                    // is.
                    if (lengthSum < outLimited.MaxOutstandingBytes)
                    {
                        usingLock = false;

                        // A pipelined request also waits for the requests ahead of it: 500 ms plus
                        // 1200 ms outstanding gives 1700, a sum above 60,000 is clamped, and a
                        // timeout of 0, or one already at or above the cap, is left as it is.
                        if (timeout != 0 && timeout < MaxAccumulatedTimeoutMs)
                        {
                            timeout += timeoutSum;
                            if (timeout > MaxAccumulatedTimeoutMs)
                            {
                                timeout = MaxAccumulatedTimeoutMs;
                            }
                        }


                        _logger.Trace("Not using lock for {0}, accumulated timeout: {1}", request, timeout);
                    }
                }

                // The lock is only awaited when it is needed; with -1 the wait never times out and
                // only the token can end it.
                canEnter = !usingLock || await _sendLock.WaitAsync(-1, cancel).ConfigureAwait(false);
            }
            catch (OperationCanceledException oce)
            {
                // A cancelled wait leaves canEnter false, so the request is not sent.
                _logger.Error(oce);
            }

            // Returning here before the try block means the finally below never releases a lock
            // that was not taken.
            if (!canEnter)
            {
                _logger.Warn("Waiting to send timed-out for " + request + ".");
                return new NoRalretraElement();
            }

            try
            {
                // A timeout of 0 means send and return without waiting for any reply.
                var waitForResponse = timeout != 0;
                // The element's Timeout can end up larger than the timeout computed above because
                // of MinimumTimeout, and the wait below uses the element's value.
                var requestElement = CreateRequestElement(request, model, silent, linkId, timeout);
                if (requestElement is NoRalretraElement)
                {
                    return requestElement;
                }

                var byteArray = this.Protocol.RalretraElementToByteArray(requestElement, out var transactionId);
                // The message is logged at the configured RALRETRA log level, with the silent
                // state appended.
                _logger.Log(JalveLorFeature.RalretraMessageLogLevel, "<== RALRETRA: " + requestElement.ToStringWithCompleteInParams + " " + (silent ? "(silent)" : ""));

                // The context registers the request in _outstandingRequests so that response
                // handlers can find it. Disposing it at the end of the using block is expected to
                // remove it again through RemoveRequestContext.
                using (var requestContext = CreateRequestContext(requestElement, cancel))
                {
                    // Clears any earlier signal before sending, so the wait below only ends for
                    // this request's reply, a timeout sweep or Dispose.
                    requestContext.AutoResetEvent.Reset();

                    //Send the request message
                    SerialIo.Send(byteArray.ToArray());
                    // Stored so the pipelining byte count above and the reply both carry the bytes
                    // actually sent.
                    requestContext.Request.Sent = byteArray;

                    if (!silent)
                    {
                        // Queued for the notification loop rather than raised on this thread.
                        FireRequestSent(requestContext.Request);
                    }

                    //Wait for the response message and time out if no response
                    if (cancel.IsCancellationRequested)
                    {
                        // Cancellation is only logged at this point; the request has already been
                        // sent and the wait still happens.
                        _logger.Error("Cancellation token was set, don't wait for any response.");
                    }

                    // The wait cannot be cancelled; it ends on a signal or after the element's
                    // timeout.
                    if (waitForResponse && !requestContext.AutoResetEvent.WaitOne(TimeSpan.FromMilliseconds(requestElement.Timeout)))
                    {
                        // If the context already reports a received response, the timeout is
                        // ignored and the stored response is returned below.
                        if (!requestContext.ResponseReceived)
                        {
                            //ie the connection is ok but the FT device has crashed or the event callback event has been unsafely attached somewhere
                            if (_connectionStatus == AlleZoConnectionStatus.Connected)
                            {
                                _logger.Warn("End wait for response timed out! " + requestElement.FamilyAndCommand);
                            }

                            // Marks the element as timed out without changing the connection
                            // status; the protocol is reset before the timed-out element is
                            // returned.
                            HandleResponseTimeout(requestElement, silent, false);
                            _protocol.Reset();

                            return requestElement;
                        }
                        else
                        {
                            _logger.Warn("Received response timeout but message flagged as received.");
                        }
                    }

                    // Fire-and-forget requests return their own element once the bytes are sent.
                    if (!waitForResponse)
                    {
                        _logger.Trace("Timeout is set to 0, response not expected.");
                        return requestContext.Request;
                    }

                    // A null Response after a signalled wait falls through to a NoRalretraElement. For
                    // example, a context that was only signalled by TimeoutOutstandingRequests
                    // ends up this way.
                    if (requestContext.Response != null)
                    {
                        // The response carries the request's bytes as well as its own.
                        requestContext.Response.Sent = byteArray;
                        return requestContext.Response;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from the transport or the encoder, becomes a
                // NoRalretraElement.
                _logger.Error(e);
            }
            finally
            {
                // Released only when it was taken, since pipelined requests skip it.
                if (usingLock)
                {
                    _sendLock.Release();
                }
            }

            return new NoRalretraElement();
        }

        /// <summary>
        /// Marks the context's request as timed out and wakes its waiter, unless the wait handle
        /// has already been closed by disposing the context.
        /// </summary>
        protected void HandleResponseTimeout(RequestContext requestContext)
        {
            HandleResponseTimeout(requestContext.Request, requestContext.Request.Silent, false);

            if (!requestContext.AutoResetEvent.SafeWaitHandle.IsClosed)
            {
                requestContext.AutoResetEvent.Set();
            }
        }

        /// <summary>
        /// Stamps Timeout and the stopwatch delay on the element and resets the shared stopwatch.
        /// Silent requests raise no ResponseTimedOut and never change the connection status; the
        /// shown callers all pass false for changeConnectionStatus.
        /// </summary>
        protected void HandleResponseTimeout(RalretraElement currentRequestElement, bool silent, bool changeConnectionStatus)
        {
            _logger.Trace(() => "HandleResponseTimeout: " + currentRequestElement?.FamilyAndCommand);

            _stopWatch.Stop();

            if (currentRequestElement != null)
            {
                currentRequestElement.ResponseResult = ResponseResult.Timeout;
                currentRequestElement.Delay = (int)_stopWatch.ElapsedMilliseconds;
            }

            _stopWatch.Reset();

            if (!silent & changeConnectionStatus)
            {
                ConnectionStatus = AlleZoConnectionStatus.NotConnected;
            }

            if (currentRequestElement != null && !silent)
            {
                ResponseTimedOut?.Invoke(this, new ResponseTimedOutArgs(currentRequestElement));
            }
        }

        /// <summary>
        /// Raised on the event queue loop.
        /// </summary>
        protected void FireEventReceived(ProtocolEventArgs args)
        {
            AlleZoEventReceived?.Invoke(this, args);
        }

        /// <summary>
        /// Raised on the event queue loop for elements the device sent as requests.
        /// </summary>
        protected void FireRequestReceived(ProtocolEventArgs args)
        {
            AlleZoRequestReceived?.Invoke(this, args);
        }

        protected void FireAutoDetectChanged(bool e)
        {
            AutoDetectChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only compiled in DEBUG builds; calls to it are removed from other builds. It logs the
        /// first stack frame outside the send path and the framework, and First throws if every
        /// frame is filtered out.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugLogAlleZoSendCaller(string ralretraCommand)
        {
            var caller = Environment.StackTrace.Split('\n').First(line => !line.Contains("System.Environment")
                                                                          && !line.Contains("DebugLogAlleZoSendCaller")
                                                                          && !line.Contains("AlleZo.AlleZo.Send")
                                                                          && !line.Contains("JalveLor.Linking.DeviceNode.Send")
                                                                          && !line.Contains("JalveLor.Linking.DeviceNode.<SendAsync>")
                                                                          && !line.Contains("System.Runtime.CompilerServices")
                                                                          && !line.Contains("System.Threading"));

            _logger.Debug("SendCaller: " + ralretraCommand + " " + caller);
        }

        /// <summary>
        /// Queued so subscribers run on the notification loop in the order the requests were sent.
        /// </summary>
        protected void FireRequestSent(RalretraElement e)
        {
            _pendingUiEvents.Enqueue(new RequestSentEventArgs(e));
        }

        /// <summary>
        /// The silent flag travels with the notification; the loop raises ResponseReceived only for
        /// non-silent responses and AnyResponseReceived for all of them.
        /// </summary>
        protected void FireResponseReceived(INode source, RalretraElement e, bool silent)
        {
            _pendingUiEvents.Enqueue(new ResponseReceivedEventArgs(source, e, silent));
        }

        protected void FireClientConnected(string e)
        {
            ClientConnected?.Invoke(this, e);
        }

        protected void FireClientDisconnected(string e)
        {
            ClientDisconnected?.Invoke(this, e);
        }

        /// <summary>
        /// Protocol log events are forwarded on the thread that raised them.
        /// </summary>
        protected void ProtocolOnHandleLogEvent(object sender, ProtocolLogEventArgs s) => FireAlleZoLogEventReceived(s);

        protected void FireProtocolChanged(IProtocol protocol)
        {
            ProtocolChanged?.Invoke(this, protocol);
        }
        #endregion

        protected void SocketServerOnClientConnected(object sender, string s)
        {
            FireClientConnected(s);
        }

        protected void SocketServerOnClientDisconnected(object sender, string s)
        {
            FireClientDisconnected(s);
        }

        private void ParserOnParseFailed(object sender, string s)
        {
            _logger.Error("Parse failed, " + s);
        }

        /// <summary>
        /// Blank names are logged and not forwarded to RalretraDefinitionLoaded.
        /// </summary>
        private void ParserOnParseCompleted(object sender, string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                _logger.Warn("ParserOnParseCompleted was passed an empty string.");
                return;
            }

            FireRalretraDefinitionLoaded(s);
        }

        /// <summary>
        /// Runs on the protocol's thread and only enqueues work; the element is cloned, while
        /// Payload, Message and Node are the same references as in the original arguments.
        /// </summary>
        private void ProtocolOnHandleEvent(object sender, ProtocolEventArgs args)
        {
            //make a shallow copy of the event args
            ProtocolEventArgs argsCopy = new ProtocolEventArgs
            {
                Element = args.Element?.CloneElement(),
                IsBroadcastEvent = args.IsBroadcastEvent,
                Message = args.Message,
                MessageType = args.MessageType,
                Payload = args.Payload,
                Node = args.Node
            };

            // The same copy goes into both queues, so both loops see the same element instance.
            _eventQueue.Enqueue(argsCopy);

            // The flag is checked at enqueue time; EnableEventCache creates the queue before
            // setting it.
            if (_useEventCache)
            {
                _eventCacheQueue.Enqueue(argsCopy);
            }

            // One release per event; the loop drains the whole queue per wake-up, so any extra
            // counts only cause empty passes.
            _eventQueueSignal.Release();
        }

        /// <summary>
        /// Starts the loop that serves the AwaitEvent methods. While a name is awaited it takes
        /// cached events in order and tries to match them, polling every 10 ms when the queue is
        /// empty; otherwise it sleeps on _eventCacheQueueSignal.
        /// </summary>
        private void CreateHandleEventCacheQueue()
        {
            // A loop from an earlier call is cancelled before its source is disposed and replaced.
            if (_eventCacheQueueCancel != null)
            {
                if (!_eventCacheQueueCancel.IsCancellationRequested) _eventCacheQueueCancel.Cancel();
                _eventCacheQueueCancel.Dispose();
            }

            _eventCacheQueueCancel = new CancellationTokenSource();
            var cancellationToken = _eventCacheQueueCancel.Token;

            _eventCacheQueue = new EventCacheQueue<ProtocolEventArgs>();

            _handleEventCacheQueueTask = Task.Run(async () =>
            {
                _logger.Trace("Starting handling event cache queue");

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // The inner loop ends when the await method clears _awaitedEventName in
                        // its finally block; unmatched events taken in the meantime are discarded.
                        while (!string.IsNullOrEmpty(_awaitedEventName))
                        {
                            if(_eventCacheQueue.TryDequeue(out var element))
                            {
                                TryHandleAwaitedEvent(element);
                            }
                            else
                            {
                                await Task.Delay(10, cancellationToken);
                            }
                        }

                        // The wait ends at the next release by an await method; the initial count
                        // of 1 lets the first pass through without waiting.
                        await _eventCacheQueueSignal.WaitAsync(cancellationToken);
                    }
                    catch (TaskCanceledException) { }
                    catch (OperationCanceledException) { }
                    catch (Exception e)
                    {
                        _logger.Error("Concurrent event cache queue error");
                        _logger.Error(e);
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Starts the loop that delivers device events in arrival order. An earlier loop is
        /// cancelled and a fresh queue is created, so events still in the old queue are lost.
        /// </summary>
        private void CreateHandleQueueTask()
        {
            if(_eventQueueCancel != null)
            {
                if (!_eventQueueCancel.IsCancellationRequested) _eventQueueCancel.Cancel();
                _eventQueueCancel.Dispose();
            }

            _eventQueueCancel = new CancellationTokenSource();
            var cancellationToken = _eventQueueCancel.Token;
            _eventQueue = new ConcurrentQueue<ProtocolEventArgs>();

            _handleQueueTask = Task.Run(async () =>
            {
                _logger.Trace("Starting handling of events queue");

                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // Drains everything that is queued before waiting again; one handler call
                        // per event.
                        while (_eventQueue.TryDequeue(out ProtocolEventArgs args))
                        {
                            ProtocolOnHandleEvent(args);
                        }

                        _logger.Trace("Waiting for event signal");
                        await _eventQueueSignal.WaitAsync(cancellationToken);
                    }
                    catch (TaskCanceledException) {}
                    catch (OperationCanceledException) {}
                    catch (Exception e)
                    {
                        _logger.Error("Concurrent Queue error");
                        _logger.Error(e);
                    }
                }

                _logger.Trace("Handling of events queue ended");
            }, cancellationToken);
        }

        /// <summary>
        /// Without the event cache, awaited events are matched here on the queue loop; with the
        /// cache, the cache loop does the matching. Either way the event is also passed on to
        /// subscribers.
        /// </summary>
        private void ProtocolOnHandleEvent(ProtocolEventArgs args)
        {
            if (!_useEventCache)
            {
                TryHandleAwaitedEvent(args);
            }

            HandleDeviceInitiatedCommunication(args);
        }

        /// <summary>
        /// Stops the cache loop, clears its queue and sets it to null; the task is disposed under
        /// the same WaitingForActivation check as in Dispose.
        /// </summary>
        private void DisposeEventCache()
        {
            _eventCacheQueueCancel?.Cancel();
            _eventCacheQueueCancel?.Dispose();

            if (_eventCacheQueue != null)
            {
                _eventCacheQueue.Clear();
                _eventCacheQueue = null;
            }

            if (_handleEventCacheQueueTask != null && _handleEventCacheQueueTask.Status != TaskStatus.WaitingForActivation)
            {
                _handleEventCacheQueueTask.Dispose();
            }
        }

        /// <summary>
        /// An event matches when its FamilyAndCommand equals the awaited name, or the name is "*",
        /// and either no link is awaited or its node id is equal to the awaited link. With "*" and
        /// link 3, an event from node 5 is ignored.
        /// </summary>
        private void TryHandleAwaitedEvent(ProtocolEventArgs args)
        {
            if (_awaitedEventName == null || args.Element == null)
                return;

            if (args.Element.FamilyAndCommand != _awaitedEventName && _awaitedEventName != "*")
                return;

            if (!_awaitedEventLinkId.HasValue || _awaitedEventLinkId.Value == args.Node.Id)
            {
                // The element is stored before the token is cancelled, so the awaiting method's
                // catch block always finds it set.
                _awaitedEventElement = args.Element;
                _awaitEventCancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Drops the event, with a hex dump in the log, when the parser is neither loaded nor
        /// holding a model. Elements encoded as requests go to AlleZoRequestReceived; everything
        /// else, including broadcasts and events without an element, goes to AlleZoEventReceived.
        /// </summary>
        private void HandleDeviceInitiatedCommunication(ProtocolEventArgs args)
        {
            if (!_parser.IsLoaded && _parser.LoadedModel == null)
            {
                _logger.Warn($"Event received, but parser not yet loaded. Data: {ByteArrayToString(args.Payload)} Message: {ByteArrayToString(args.Message)} MessageTypeState: {args.MessageType}");
                return;
            }

            // Broadcast events are delivered but not logged.
            if (args.Element != null && !args.IsBroadcastEvent)
                _logger.Log(JalveLorFeature.RalretraMessageLogLevel, "HandleEvent: " + args.Element.FamilyAndCommand + " " + args.Element.LogResponseAsText());

            if (args.Element?.EncodeAsType == RalretraElementType.Request)
            {
                FireRequestReceived(args);
                return;
            }

            FireEventReceived(args);
        }

        /// <summary>
        /// Returns true when the id is positive and a callback is registered; the entry is removed
        /// in finally even if the callback throws, and the exception then propagates to the
        /// protocol. An id of 0 or an unknown id returns false, so the caller falls back to
        /// matching by request id.
        /// </summary>
        private bool HandledByTransaction(int transactionId, RalretraElement element)
        {
            if (transactionId > 0)
            {
                if (!_pendingTransactions.TryGetValue(transactionId, out var item))
                    return false;

                try
                {
                    _logger.Trace($"Handling transaction: {transactionId}");
                    item.Action.Invoke(element);
                }
                finally
                {
                    if (!_pendingTransactions.TryRemove(transactionId, out var @out)) _logger.Error("Failed to remove pending transaction");
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles an error reply: the element is marked Error and goes to a transaction callback
        /// if one is registered. Otherwise the matching request records the delay, raw bytes and
        /// error, a combined element becomes its response, and its waiter is woken.
        /// </summary>
        private void ProtocolOnHandleResponseNotOk(object sender, ResponseNotOkArgs args)
        {
            _logger.Warn("Response not ok: " + args.Error);

            args.Element.Received = args.RawMessage;
            args.Element.ResponseResult = ResponseResult.Error;

            if (HandledByTransaction(args.TransactionId, args.Element)) return;

            // The match can fall back to FamilyAndCommand, see GetMatchingContext; with no match
            // the error is only logged above.
            var requestContext = GetMatchingContext(args.Element);
            if (requestContext == null)
                return;

            MeasureDelay(requestContext.Request);

            requestContext.Request.Received = args.RawMessage;
            requestContext.Request.ResponseResult = ResponseResult.Error;
            requestContext.Request.Error = args.Element.Error;

            // The combined clone becomes the response, so the waiter receives the Error result
            // instead of a timeout.
            var combinedNotOkElement = args.Element.CloneElementCombined(requestContext.Request);
            SetResponseForOutstandingRequest(combinedNotOkElement);

            // Silent requests do not raise ResponseNotOkReceived.
            if (requestContext.Request?.Silent != true)
            {
                FireResponseNotOkReceived($"Response for message: {args.Element.FamilyAndCommand} failed ({args.Error})", args.Element);
            }

            requestContext.AutoResetEvent.Set();
        }

        /// <summary>
        /// The transaction check runs before Received and ResponseResult are set, so a callback
        /// receives the element without them.
        /// </summary>
        private void ProtocolOnHandleResponse(object sender, ResponseOkArgs args)
        {
            if (HandledByTransaction(args.TransactionId, args.Element)) return;

            args.Element.Received = args.RawMessage;
            args.Element.ResponseResult = ResponseResult.Ok;

            HandleResponse(args.Element);
        }

        /// <summary>
        /// Finds the waiting request, records the delay, stores a clone that combines the reply
        /// with the request and wakes the waiter. An exception during this is routed to the error
        /// path, so the waiter receives an Error result instead of timing out.
        /// </summary>
        private void HandleResponse(RalretraElement ralretraElement)
        {
            _logger.Trace("HandleResponse: " + ralretraElement.FamilyAndCommand);

            var requestContext = GetMatchingContext(ralretraElement);

            // Runs even when no request matches, so the shared stopwatch is reset in every case.
            MeasureDelay(requestContext?.Request);

            _logger.Log(JalveLorFeature.RalretraMessageLogLevel, ralretraElement.Silent ? ralretraElement.LogResponseAsText() + " (silent)" : ralretraElement.LogResponseAsText() ?? "");

            try
            {
                // A reply with no matching request is only logged.
                if (requestContext == null)
                    return;

                // When both ids are non-zero and differ, the reply is dropped and the waiter is
                // not woken, so that request ends in a timeout.
                if (requestContext.Request != null && requestContext.Request.TransactionId != 0 && ralretraElement.TransactionId != 0 && requestContext.Request.TransactionId != ralretraElement.TransactionId)
                {
                    _logger.Warn($"Transaction id mismatch for incoming response, expected {requestContext.Request.TransactionId}, got {ralretraElement.TransactionId}");
                    return;
                }

                if (requestContext.Request != null)
                {
                    var combinedElement = ralretraElement.CloneElementCombined(requestContext.Request);
                    SetResponseForOutstandingRequest(combinedElement);
                }

                // Wakes the thread in RequestAndWaitAsync, which then returns the stored response.
                requestContext.AutoResetEvent.Set();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to clone element in handle response");
                _logger.Error(e);

                ProtocolOnHandleResponseNotOk(this, new ResponseNotOkArgs
                {
                    Element = ralretraElement,
                    Error = e.Message,
                    RawMessage = ralretraElement.Received,
                    TransactionId = ralretraElement.TransactionId
                });
            }
        }

        private void AutoDetectConnectedOnAutoDetectChanged(object sender, bool b)
        {
            FireAutoDetectChanged(b);
        }

        /// <summary>
        /// Checks the fixed-key request, then drops it. The thread waiting on that request is not
        /// woken and ends by timeout, and FireSendFailed repeats the silent check itself.
        /// </summary>
        private void SerialComPortOnSendFailed(object sender, string s)
        {
            if(_outstandingRequests.TryGetValue(RalretraElementSingleId, out var requestContext) && !requestContext.Request.Silent)
            {
                FireSendFailed(s);
            }

            ClearCurrentRequestElement();
        }

        /// <summary>
        /// Clears old nodes, initializes the protocol, and for discoverable protocols discovers and
        /// connects nodes. Returns FailedProtocolInit or FailedDiscoverAndConnect on those
        /// failures, Connected otherwise, or the current status when already closed.
        /// </summary>
        private async Task<AlleZoConnectionStatus> TryConnectAsync(CancellationToken cancel, INodeConnectFilter nodeConnectFilter)
        {
            if (IsClosed)
            {
                _logger.Warn("Trying to connect async while the AlleZo is closed");
                return ConnectionStatus;
            }

            _logger.Trace("TryConnectAsync");
            DisableAutoDetectConnected(true);

            try
            {
                // An exception while clearing is logged and the connect continues.
                _linkHost.ClearNodes();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            if (!await StartCommunicationAsync(cancel).ConfigureAwait(false))
            {
                return AlleZoConnectionStatus.FailedProtocolInit;
            }

            // Protocols that are not linkable and discoverable connect without discovery.
            if (Protocol is ILinkable { IsDiscoverable: true } linkable)
            {
                try
                {
                    _discoverAndConnectCancellation?.Dispose();
                    _discoverAndConnectCancellation = new CancellationTokenSource();
                    // Linking the caller's token with the local source lets either a caller
                    // cancellation or a transport disconnect stop discovery.
                    var combinedCancel = CancellationTokenSource.CreateLinkedTokenSource(cancel, _discoverAndConnectCancellation.Token);

                    await _linkHost.DiscoverAndConnectAsync(linkable.DiscoverTimeout, combinedCancel.Token, nodeConnectFilter).ConfigureAwait(false);

                    SetDefaultNode(_linkHost.DefaultNode?.Id ?? 0);
                }
                catch (JalveLorDiscoverAndConnectFailedException)
                {
                    // The discovery failure is recognized whether it is thrown directly or wrapped
                    // in an AggregateException.
                    return AlleZoConnectionStatus.FailedDiscoverAndConnect;
                }
                catch (AggregateException e) when (e.InnerExceptions.Any(ie => ie is JalveLorDiscoverAndConnectFailedException))
                {
                    return AlleZoConnectionStatus.FailedDiscoverAndConnect;
                }
            }

            // Silent, and ignored while locked; OpenAsync enables auto-detect again in its finally
            // block.
            EnableAutoDetectConnected(true);
            return AlleZoConnectionStatus.Connected;
        }

        /// <summary>
        /// Returns false when already cancelled, when protocol init throws, or at the first setup
        /// command whose result is not Ok; otherwise each setup command from InitAsync is sent
        /// silently in order with the default timeout.
        /// </summary>
        private async Task<bool> StartCommunicationAsync(CancellationToken cancel)
        {
            if (cancel.IsCancellationRequested)
            {
                _logger.Error("StartCommunicationAsync cancelled before method even started");
                return false;
            }

            try
            {
                // Without a loaded model header the protocol receives an empty dictionary.
                var header = _parser?.LoadedModel?.Header?.ProtocolItems ?? new Dictionary<string, string>();
                var setupCommandList = await this.Protocol.InitAsync(this, header, cancel).ConfigureAwait(false);

                // Registered after init and before the setup commands, so the transaction lookup
                // is in place when they run.
                this.SetupTransactionHandling();

                foreach (var command in setupCommandList)
                {
                    var response = await SendAsync(command, cancel, silent: true).ConfigureAwait(false);

                    if (response.ResponseResult != ResponseResult.Ok)
                    {
                        _logger.Warn("Protocol init response failed for command: " + command);
                        return false;
                    }
                }

                return true;
            }
            catch (ProtocolDetectionTimeoutException e)
            {
                // A protocol detection timeout is logged at Debug level only; other exceptions are
                // logged as errors.
                _logger.Debug(e.Message);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Signals _openSerialWaitHandle; each port failure handler calls this first.
        /// </summary>
        private void OnPortLost()
        {
            _openSerialWaitHandle.Set();
        }

        /// <summary>
        /// Port lost maps to NotFound, and the fixed-key request is dropped.
        /// </summary>
        private void SerialComPortOnPortLost(object sender, string s)
        {
            OnPortLost();
            ConnectionStatus = AlleZoConnectionStatus.NotFound;
            ClearCurrentRequestElement();
        }

        /// <summary>
        /// Port in use maps to Occupied, and the fixed-key request is dropped.
        /// </summary>
        private void SerialComPortOnPortInUse(object sender, string s)
        {
            OnPortLost();
            ConnectionStatus = AlleZoConnectionStatus.Occupied;
            ClearCurrentRequestElement();
        }

        /// <summary>
        /// Failure to open maps to NotConnected, and the fixed-key request is dropped.
        /// </summary>
        private void SerialComPortOnPortFailedToOpen(object sender, string s)
        {
            OnPortLost();
            ConnectionStatus = AlleZoConnectionStatus.NotConnected;
            ClearCurrentRequestElement();
        }

        /// <summary>
        /// Unlike the port handlers, this one leaves the fixed-key request registered.
        /// </summary>
        private void SerialIoOnConnectionFailed(object sender, string s)
        {
            OnPortLost();
            ConnectionStatus = AlleZoConnectionStatus.NotConnected;
        }

        /// <summary>
        /// Only the fixed-key entry is removed; requests keyed by an async protocol id stay
        /// registered, and the removed request's waiter is not signalled.
        /// </summary>
        private void ClearCurrentRequestElement()
        {
            _outstandingRequests.TryRemove(RalretraElementSingleId, out _);
        }

        /// <summary>
        /// Runs for the life of the instance and raises the queued notifications in order. It polls
        /// every 50 ms while the queue is empty; a handler exception is logged and the loop goes
        /// on, and the loop ends when _backgroundCancel is cancelled.
        /// </summary>
        private void StartResponseReceivedHandling()
        {
            Task.Run(async () =>
            {
                try
                {
                    while (!_backgroundCancel.IsCancellationRequested)
                    {
                        if (_pendingUiEvents.TryDequeue(out var uiEvent))
                        {
                            try
                            {
                                switch (uiEvent)
                                {
                                    case ResponseReceivedEventArgs response:
                                        if (!response.Silent)
                                        {
                                            ResponseReceived?.Invoke(this, response);
                                        }

                                        AnyResponseReceived?.Invoke(this, response);
                                        break;
                                    case RequestSentEventArgs request:
                                        RequestSentElement?.Invoke(this, request.Request);
                                        RequestSent?.Invoke(this, request.Request.RequestAsText());
                                        break;
                                    default:
                                        // Thrown inside the per-event try, so an unexpected type
                                        // is logged and skipped.
                                        throw new InvalidOperationException($"Unsupported type of {nameof(EventArgs)}: {uiEvent.GetType().FullName}");
                                }
                            }
                            catch (Exception e)
                            {
                                _logger.Error("Failed invoking UI event:");
                                _logger.Error(e);
                            }
                        }
                        else
                        {
                            // A cancelled delay throws TaskCanceledException, which the outer
                            // catch turns into a quiet end of the loop.
                            await Task.Delay(50, _backgroundCancel.Token).ConfigureAwait(false);
                        }
                    }
                }
                catch (TaskCanceledException) { }
                catch (Exception e)
                {
                    _logger.Error("ExternalEventHandling failed");
                    _logger.Error(e);
                }
            }, _backgroundCancel.Token);
        }

        /// <summary>
        /// Reads and resets the shared stopwatch, writing the elapsed milliseconds to the request
        /// when there is one; the reset happens in both cases.
        /// </summary>
        private void MeasureDelay(RalretraElement currentRequestElement)
        {
            _stopWatch.Stop();

            if (currentRequestElement != null)
            {
                currentRequestElement.Delay = (int)_stopWatch.ElapsedMilliseconds;
            }

            _stopWatch.Reset();
        }

        /// <summary>
        /// Starts the shared stopwatch, which has no effect if it is already running, and stores
        /// the sent bytes on the fixed-key request if one exists.
        /// </summary>
        private void TransceiverOnBytesSent(object sender, byte[] bytes)
        {
            _stopWatch.Start();

            if (_outstandingRequests.TryGetValue(RalretraElementSingleId, out var context))
            {
                context.Request.Sent = bytes;
            }
        }

        /// <summary>
        /// Async protocols receive only the bytes; other protocols also receive the fixed-key
        /// request, or null when none is waiting.
        /// </summary>
        private void TransceiverOnBytesReceived(object sender, byte[] bytes)
        {
            lock (addLock)
            {
                if (this.Protocol is IAsyncProtocol asyncProtocol)
                {
                    asyncProtocol.Add(bytes);
                }
                else
                {
                    _outstandingRequests.TryGetValue(RalretraElementSingleId, out var context);
                    this.Protocol?.Add(bytes, context?.Request);
                }
            }
        }

        private void FireConnectionStatusChanged(AlleZoConnectionStatus e)
        {
            ConnectionStatusChanged?.Invoke(this, e);
        }

        private void FireRalretraDefinitionMissing(string e)
        {
            RalretraDefinitionMissing?.Invoke(this, e);
        }

        private void FireRalretraDefinitionLoaded(string e)
        {
            RalretraDefinitionLoaded?.Invoke(this, e);
        }

        /// <summary>
        /// SendFailed is suppressed only when a fixed-key request exists and is silent; with no
        /// such request it is always raised.
        /// </summary>
        private void FireSendFailed(string e)
        {
            _logger.Warn("FireSendFailed() Message: " + e);

            if(_outstandingRequests.TryGetValue(RalretraElementSingleId, out var requestContext))
            {
                if(!requestContext.Request.Silent)
                {
                    SendFailed?.Invoke(this, e);
                }
            }
            else
            {
                SendFailed?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Applies the protocol's BreakState and BaudRate settings to the COM port; the dynamic
        /// cast converts the value at run time, and other keys are ignored.
        /// </summary>
        private void ProtocolOnHandleCustomSettings(object sender, Dictionary<string, object> dictionary)
        {
            foreach (var setting in dictionary)
            {
                switch (setting.Key)
                {
                    case "BreakState":
                        SerialComPort.BreakState = (dynamic)setting.Value;
                        break;
                    case "BaudRate":
                        SerialComPort.BaudRate = (dynamic)setting.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// An already listening server is closed and restarted on the new port; listening starts on
        /// the thread pool, so this returns before the server is listening.
        /// </summary>
        private void StartSocketServer(int listeningPort)
        {
            SocketServerListeningPort = listeningPort;

            if (_socketServer.Listening)
            {
                _socketServer.Close();
            }

            Task.Run(() => { _socketServer.StartListening(listeningPort); });
        }

        /// <summary>
        /// Sends silently with the default timeout and blocks the thread that raised the protocol
        /// event until the reply or the timeout.
        /// </summary>
        private void ProtocolOnSendMessageRequested(object sender, string s)
        {
            this.Send(s, DefaultResponseTimeout, true);
        }

        /// <summary>
        /// The previous source is cancelled but not disposed, and a new one replaces it for the
        /// next synchronous Open.
        /// </summary>
        private void ForceCloseOpenAttempt()
        {
            if (_closeDeviceSource != null && !_closeDeviceSource.IsCancellationRequested)
            {
                _closeDeviceSource.Cancel();
            }

            _closeDeviceSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Marks the connection as lost, stops a running discovery, wakes every blocked request as
        /// a timeout and resets the default node to link 0.
        /// </summary>
        private void SerialIoOnDisconnected(object sender, string s)
        {
            ConnectionStatus = AlleZoConnectionStatus.NotConnected;

            if (_discoverAndConnectCancellation?.IsCancellationRequested == false)
            {
                _logger.Info("Cancelling DiscoverAndConnectAsync");
                _discoverAndConnectCancellation.Cancel();
            }

            this.TimeoutOutstandingRequests();
            // Returns at once when the default link already resolves to 0.
            this.SetDefaultNode(0);
        }

        /// <summary>
        /// Returns null for an unknown id; the protocol receives this lookup through
        /// SetupTransactionHandling.
        /// </summary>
        private RalretraElement ElementFromTransactionId(int id)
        {
            _pendingTransactions.TryGetValue(id, out var item);
            return item?.RalretraElement;
        }

        /// <summary>
        /// Returns null only for a null element; without an async protocol every element shares the
        /// fixed key.
        /// </summary>
        private string GetRalretraElementId(RalretraElement ralretraElement)
        {
            if (ralretraElement == null)
            {
                return null;
            }

            if (this.Protocol is not IAsyncProtocol asyncProtocol)
            {
                return RalretraElementSingleId;
            }

            return asyncProtocol.GetRalretraElementId(ralretraElement);
        }

        /// <summary>
        /// Invoked when a RequestContext is disposed. A key that is already gone, for example after
        /// Dispose or ClearCurrentRequestElement removed it, only produces a warning.
        /// </summary>
        private void RemoveRequestContext(RequestContext requestContext)
        {
            if (requestContext == null)
            {
                _logger.Error($"Can't remove null {nameof(RequestContext)}");
                return;
            }

            var requestId = GetRalretraElementId(requestContext.Request);

            if (!_outstandingRequests.TryRemove(requestId, out _))
            {
                _logger.Warn($"Failed to remove {nameof(RequestContext)} with id: " + requestId);
            }
        }

        /// <summary>
        /// Stores the response on the request it matches; with no match the response is logged as
        /// an error and dropped.
        /// </summary>
        private void SetResponseForOutstandingRequest(RalretraElement response)
        {
            var responseId = GetRalretraElementId(response);

            if (responseId == null)
            {
                return;
            }

            _logger.Trace("Response Id: {0}", responseId);
            var requestContext = GetMatchingContext(response);

            if (requestContext != null)
            {
                requestContext.SetResponse(response);
            }
            else
            {
                _logger.Error($"Failed to add response for: {responseId}, found no outstanding request");
            }
        }

        private RequestContext GetMatchingContext(RalretraElement input)
        {
            // GetRalretraElementId returns null only for a null element. A null key here would make
            // TryGetValue throw, so callers must pass an element.
            if (_outstandingRequests.TryGetValue(GetRalretraElementId(input), out var requestContext))
                return requestContext;

            // The fallback takes the first request with the same FamilyAndCommand; with several
            // such requests outstanding, which one is chosen depends on the dictionary's
            // enumeration order.
            var candidate = _outstandingRequests.Values.FirstOrDefault(v => v.Request.FamilyAndCommand == input.FamilyAndCommand);

            if (candidate != null)
            {
                _logger.Warn("Element {0} matched indirectly", input.FamilyAndCommand);
                return candidate;
            }

            return null;
        }

        /// <summary>
        /// Clears only the event cache queue, and only while the cache is enabled; the main event
        /// queue is never cleared here.
        /// </summary>
        private void TryClearEventQueue()
        {
            if (_useEventCache)
            {
                _eventCacheQueue.Clear();
            }
            else
            {
                _logger.Warn("Event cache queue is not enabled. Not possible to clear queue.");
            }
        }
    }
}
