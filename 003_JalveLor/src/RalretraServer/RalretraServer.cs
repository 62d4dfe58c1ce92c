/*
 * Serves a JalveLor device to TCP clients: an accept loop hands each connection to its own
 * background task, which reads command text, routes it to the main device, a linked node, a
 * native-attributes handler or a local command interpreter, and writes back JSON. InitComPortAsync
 * or InitTcpSocketAsync sets up the device link and calls Start to open the listener only once the
 * link opens as Connected. Normal mode keeps a connection open for many commands and can push
 * device events, with a per-client lock keeping writes apart. Http mode answers one GET and
 * closes. Dispose trips a shared cancellation source and closes every client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using JalveLor.Exceptions;
using JalveLor.Format;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.NativeAttributes.Models;
using JalveLor.Protocols.Creators;
using JalveLor.Robotics;
using JalveLor.Robotics.Commands;
using JalveLor.Robotics.Commands.CommandResults;
using JalveLor.Robotics.MowerInterface;
using JalveLor.SerialComWrapper;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.RalretraServer.Json;
using JalveLor.Watches;

namespace JalveLor.RalretraServer
{
    /// <summary>
    /// Holds one device link for its lifetime; the mode, JSON format and event flag are fixed at
    /// construction and apply to every client.
    /// </summary>
    public class RalretraServer : IDisposable
    {
        /// <summary>
        /// Text before the first colon that marks a legacy server command such as
        /// "[RalretraServer]:GetNodes()"; see Interpret and HandleLegacyCommand.
        /// </summary>
        private const string InternalCommandPrefix = "[RalretraServer]";
        /// <summary>
        /// Prefixes are matched with their trailing space, so "GET" alone or "GETx" is not read as
        /// a native-attributes request.
        /// </summary>
        private const string NativeAttributesGetPrefix = "GET ";
        /// <summary>
        /// SET and APPLY bodies are JSON and are handled only in Normal mode, which may read
        /// several segments to collect them.
        /// </summary>
        private const string NativeAttributesSetPrefix = "SET ";
        private const string NativeAttributesApplyPrefix = "APPLY ";

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly AlleZo.AlleZo _alleZo;
        private readonly Encoding _encoding = Encoding.UTF8;
        private readonly int _listeningPort;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        /// <summary>
        /// Keyed by the client's remote endpoint text; an entry is added when a client is accepted
        /// and removed when its task ends, and Dispose disposes whatever is left.
        /// </summary>
        private readonly ConcurrentDictionary<string, TcpClient> _clients = new ConcurrentDictionary<string, TcpClient>();
        /// <summary>
        /// Only ever set to false, so Dispose leaves the caller's AlleZo open.
        /// </summary>
        private readonly bool _shouldCloseAlleZo;
        private readonly RalretraServerMode _mode;
        /// <summary>
        /// Chooses between RalretraFormatter output and the older JsonModel shapes, for both
        /// replies and SET/APPLY bodies.
        /// </summary>
        private readonly bool _useNewJsonFormat;
        private readonly CommandInterpreter _commandInterpreter;
        private readonly Watches.Watches _watches;
        private readonly bool _enableEvents;

        /// <summary>
        /// Created by Start; it stays null if Start never ran, which Dispose allows for.
        /// </summary>
        private TcpListener _tcpListener;
        /// <summary>
        /// Set once the listener runs; guards both init methods and Start against a second call.
        /// </summary>
        private bool _isInitialized;

        public RalretraServer(
            int listeningPort,
            AlleZo.AlleZo existingAlleZo,
            Func<IMower> getMowerInterfaceFunc,
            RoboticsLoginHandler loginHandler,
            RalretraServerMode mode = RalretraServerMode.Normal,
            int? discoverTimeoutMs = null,
            bool useNewJsonFormat = true,
            bool enableEvents = false)
        {
            _listeningPort = listeningPort;
            _alleZo = existingAlleZo ?? throw new ArgumentNullException(nameof(existingAlleZo), "existingAlleZo cannot be null");
            _mode = mode;
            _useNewJsonFormat = useNewJsonFormat;
            _shouldCloseAlleZo = false;
            // The watches share the device's parser through the model container, and the command
            // interpreter gets the same watches, so watch commands and Dispose act on one set.
            _watches = new Watches.Watches(_alleZo, new RalretraModelContainer { Parser = _alleZo.Parser });
            _commandInterpreter = new CommandInterpreter(existingAlleZo, getMowerInterfaceFunc, loginHandler, _watches, null);
            _enableEvents = enableEvents;

            // Without a value the link host keeps its own discover timeout.
            if (discoverTimeoutMs.HasValue)
            {
                _alleZo.LinkHost.DiscoverTimeout = discoverTimeoutMs.Value;
            }
        }

        public void Dispose()
        {
            // Cancelling first lets the accept loop and every client loop see the request before
            // their sockets and the listener go away.
            if (!_cancel.IsCancellationRequested)
            {
                _cancel.Cancel();
            }

            _cancel.Dispose();

            foreach (var client in _clients)
            {
                client.Value.Dispose();
            }
            _clients.Clear();
            _tcpListener?.Stop();

            if (_shouldCloseAlleZo)
            {
                _alleZo.Close();
            }

            // Watches are ended before the list is cleared, so none is dropped while still
            // running.
            _watches.EndAll();
            _watches.Clear();
        }

        public async Task InitComPortAsync(string comPort = "")
        {
            // A second init call is ignored with a warning rather than reopening the link.
            if (_isInitialized)
            {
                _logger.Warn("Already initialized");
                return;
            }

            // 115200 baud, no parity, 8 data bits, one stop bit.
            var serialCom = new Transceiver(115200, Parity.None, 8, StopBits.One, false, null, null, true);
            // The device is given the transceiver before the port is opened; InternalInitAsync
            // then opens the device and starts listening.
            _alleZo.Init(serialCom, serialCom, false, 0u, 0);
            serialCom.Init(comPort);

            // The log line appears only when the device reached Connected and the listener
            // started; a failure is logged inside InternalInitAsync or Start.
            if (await InternalInitAsync())
            {
                _logger.Info("Connected to device on " + serialCom.Id);
            }
        }

        public async Task InitTcpSocketAsync(string addressAndPort)
        {
            if (_isInitialized)
            {
                _logger.Warn("Already initialized");
                return;
            }

            var socket = new SocketClient();
            // Same order as the serial path: hand the transport to the device first, then connect
            // it with the given address text.
            _alleZo.Init(socket, new SocketTransceiverComPortMock(), false, 0u, 11032);
            socket.Init(addressAndPort);

            if (await InternalInitAsync())
            {
                _logger.Info("Connected to device on " + addressAndPort);
            }
        }

        /// <summary>
        /// Start the RalretraServer by calling either InitComPortAsync or InitTcpSocketAsync.
        /// </summary>
        public bool Start()
        {
            // Returns true here, so callers treat a repeated Start as success.
            if (_isInitialized)
            {
                _logger.Warn("Cannot call Start if RalretraServer is already initialized");
                return true;
            }

            // Subscribed before the listener opens, so connection changes are logged from this
            // point on.
            _alleZo.ConnectionStatusChanged += AlleZoOnConnectionStatusChanged;

            try
            {
                // Listens on every local interface; a busy or invalid port lands in the catch, and
                // Start returns false without setting _isInitialized.
                _tcpListener = new TcpListener(IPAddress.Any, _listeningPort);
                _tcpListener.Start();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }

            _isInitialized = true;

            // The accept loop runs in the background so Start returns at once; each accepted
            // client goes to AddClient, which starts its own task.
            Task.Run(async () =>
            {
                try
                {
                    // Cancellation is checked only between accepts, so a pending accept ends when
                    // Dispose stops the listener; the catches below let that and cancellation end
                    // the loop quietly, and any other error is logged and also stops accepting.
                    while (!_cancel.Token.IsCancellationRequested)
                    {
                        var client = await _tcpListener.AcceptTcpClientAsync();
                        AddClient(client);
                        _logger.Info("Accepted client");
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }, _cancel.Token);

            return _isInitialized;
        }

        internal static string SerializeToJson(object obj)
        {
            // Every reply built here ends with a newline, so consecutive replies on one
            // Normal-mode connection are separated by line ends.
            return JsonConvert.SerializeObject(obj, Formatting.Indented) + Environment.NewLine;
        }

        internal async Task<string> HandleCommandStringAsync(string commandString)
        {
            // A top-level "GET " request is checked before Interpret, so even text containing a
            // colon, such as "GET a:b", goes to the main device's attribute handler.
            if (commandString.StartsWith(NativeAttributesGetPrefix))
            {
                try
                {
                    // The prefix is removed and the rest is passed on as the query; failures from
                    // the handler become an ErrorResponse instead of ending the client.
                    var strippedCommand = commandString.Replace(NativeAttributesGetPrefix, "");

                    var attributesResult =
                        await _alleZo.GetNativeAttributesHandler().GetAsync(strippedCommand, CancellationToken.None);
                    return ConvertToFormattedJson(attributesResult);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    return SerializeToJson(new ErrorResponse { Message = e.Message });
                }
            }

            var command = Interpret(commandString);

            switch (command.CommandState)
            {
                case CommandState.LegacyCommand:
                    return SerializeToJson(HandleLegacyCommand(commandString));
                case CommandState.InternalCommand:
                    // Internal commands run locally through the interpreter, with the node name
                    // from Interpret, or null for an unprefixed command.
                    var internalCommandResult = await _commandInterpreter.ExecuteCommand(command.ActualCommand, string.Empty, command.NodeName);
                    return ParseExecutionResult(internalCommandResult);
                case CommandState.RalretraCommand:
                    IAlleZo device;
                    // A node prefix selects the first linked node with that exact name; no prefix
                    // means the main device.
                    if (!string.IsNullOrEmpty(command.NodeName))
                    {
                        device = _alleZo.LinkHost.Nodes.FirstOrDefault(n => n.Name == command.NodeName);
                        if (device == null)
                        {
                            return SerializeToJson(new ErrorResponse { Message = "Could not find node with name: " + command.NodeName });
                        }
                    }
                    else
                    {
                        device = _alleZo;
                    }
                    // Uses the server's token, so Dispose cancels a command still waiting on the
                    // device.
                    var result = await device.SendAsync(command.ActualCommand, _cancel.Token);
                    // An empty result means nothing matched; the error echoes the full command as
                    // typed, node prefix included.
                    if (result.IsEmpty)
                    {
                        return SerializeToJson(new ErrorResponse { Message = "No command matching: " + commandString + "." });
                    }
                    return ConvertToFormattedJson(result);
                case CommandState.NodeWithNative:
                    try
                    {
                        // Only DeviceNode entries are searched here, so a node of another type
                        // with this name is reported as not found.
                        var deviceNode = _alleZo.LinkHost.Nodes.OfType<DeviceNode>().FirstOrDefault(n => n.Name == command.NodeName);
                        if (deviceNode == null)
                        {
                            return SerializeToJson(new ErrorResponse { Message = "Could not find node with name: " + command.NodeName });
                        }
                        var nodeCommand = command.ActualCommand.Replace(NativeAttributesGetPrefix, "");
                        var nodeAttributesResult =
                            await deviceNode.GetNativeAttributesHandler().GetAsync(nodeCommand, CancellationToken.None);
                        return ConvertToFormattedJson(nodeAttributesResult);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                        return SerializeToJson(new ErrorResponse { Message = e.Message });
                    }
                default:
                    // Reached only if Interpret returns a state not handled above; the exception
                    // escapes to the client task, which logs it and closes that client.
                    throw new JalveLorException($"Invalid command state: {command.CommandState}");
            }
        }

        /// <summary>
        /// Only logs; it does not stop the listener or the clients when the link drops.
        /// </summary>
        private void AlleZoOnConnectionStatusChanged(object sender, AlleZoConnectionStatus e)
        {
            if (e == AlleZoConnectionStatus.Connected)
            {
                _logger.Info("Device connected");
            }
            else
            {
                _logger.Warn($"No connection to device ({e})");
            }
        }

        /// <summary>
        /// Splits text at its first colon into an optional node name and a command, and decides
        /// where the command runs. "Fam.Cmd()" has no colon and goes to the main device unless the
        /// interpreter claims it. "[RalretraServer]:GetNodes()" is legacy. "Fam.Cmd:x" has its
        /// period before the colon, so the whole text goes to the main device. "Node1:GET a" is a
        /// native get on Node1, and "Node1:Fam.Cmd()" runs on Node1.
        /// </summary>
        private InterpretedCommand Interpret(string commandString)
        {
            var index = commandString.IndexOf(':');

            if (index == -1)
            {
                return _commandInterpreter.CanExecute(commandString)
                    ? new InterpretedCommand(CommandState.InternalCommand, commandString, null)
                    : new InterpretedCommand(CommandState.RalretraCommand, commandString, null);
            }

            var periodIndex = commandString.IndexOf('.');
            var item = commandString[..index];
            if (item == InternalCommandPrefix)
            {
                return new InterpretedCommand(CommandState.LegacyCommand, commandString, null);
            }

            // this is a ralretra command with a period in the body :/
            if (periodIndex != -1 && index > periodIndex)
            {
                return new InterpretedCommand(CommandState.RalretraCommand, commandString, null);
            }

            var node = item;
            var actualCommand = commandString[(index + 1)..];

            // Checked before the interpreter, so a node-prefixed GET never reaches CanExecute.
            if (actualCommand.StartsWith(NativeAttributesGetPrefix))
            {
                return new InterpretedCommand(CommandState.NodeWithNative, actualCommand, node);
            }
            
            if (_commandInterpreter.CanExecute(actualCommand))
            {
                return new InterpretedCommand(CommandState.InternalCommand, actualCommand, node);
            }

            return new InterpretedCommand(CommandState.RalretraCommand, actualCommand, node);
        }

        private async Task<bool> InternalInitAsync()
        {
            // Opens the device with the protocol creator and the server token; on this path the
            // listener starts only after the device reports Connected.
            var creator = new SeltedorCreator(null);
            var connectionStatus = await _alleZo.OpenAsync(creator, _cancel.Token);
            if (connectionStatus == AlleZoConnectionStatus.Connected)
            {
                return Start();
            }
            else
            {
                _logger.Error("Failed to connect to device");
                return false;
            }
        }

        private void AddClient(TcpClient client)
        {
            // The remote endpoint text includes the port, so two connections from one host get
            // separate keys.
            var id = client.Client.RemoteEndPoint.ToString();
            _clients.TryAdd(id, client);

            Task.Run(async () =>
            {
                try
                {
                    // The mode picks the protocol for the whole connection; both handlers return
                    // when the client is done, after which the finally closes it.
                    switch (_mode)
                    {
                        case RalretraServerMode.Normal:
                            await HandleNormalCommunicationAsync(client);
                            break;
                        case RalretraServerMode.Http:
                            await HandleHttpCommunicationAsync(client);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
                finally
                {
                    // Runs on every exit, including errors and cancellation, so a finished client
                    // is disposed and dropped from the table.
                    _logger.Info("Client disconnecting");
                    client.Dispose();
                    _clients.TryRemove(id, out _);
                }
            }, _cancel.Token);
        }

        /// <summary>
        /// Serves one request per connection: a single read of up to 1024 bytes is taken as the
        /// whole request, one reply is written, and AddClient then closes the socket, matching the
        /// Connection: close header.
        /// </summary>
        private async Task HandleHttpCommunicationAsync(TcpClient client)
        {
            var stream = client.GetStream();
            var readBuffer = new byte[1024];

            var numReadBytes = await stream.ReadAsync(readBuffer, 0, readBuffer.Length, _cancel.Token);
            var request = _encoding.GetString(readBuffer, 0, numReadBytes);

            // An empty read or a bare line end gets no reply at all; the connection is simply
            // closed.
            if (!string.IsNullOrEmpty(request) && request != "\r\n")
            {
                var commandString = GetRalretraCommandFromHttpRequest(request);

                string response;
                // Non-GET requests and requests without an HTTP/ marker yield null and get a 404,
                // as a browser's favicon request does.
                if (commandString == null || commandString == "favicon.ico")
                {
                    response = GetHttpResponse(404, "NotFound /" + commandString, "text/html");
                }
                else
                {
                    // The JSON built for Normal mode is reused as the body.
                    response = GetHttpResponse(200, await HandleCommandStringAsync(commandString), "application/json");
                }
                var writeBuffer = _encoding.GetBytes(response);
                await stream.WriteAsync(writeBuffer, 0, writeBuffer.Length, _cancel.Token);
            }
        }

        private string GetHttpResponse(int status, string content, string contentType)
        {
            // Any status other than 200 is labelled NotFound; the callers only pass 200 or 404.
            var statusString = status == 200 ? "OK" : "NotFound";
            // No Content-Length is sent; the body ends when the server closes the connection.
            return $"HTTP/1.1 {status} {statusString}\r\nContent-Type: {contentType}; charset=UTF-8\r\n" +
                   $"Access-Control-Allow-Origin: *\r\nConnection: close\r\n\r\n{content}\r\n\r\n";
        }

        /// <summary>
        /// Pulls the path out of the request line. In "GET /Fam.Cmd() HTTP/1.1", HTTP/ sits at
        /// index 15, so Substring(5, 9) skips "GET /" and the space before HTTP/ and yields
        /// "Fam.Cmd()".
        /// </summary>
        private string GetRalretraCommandFromHttpRequest(string httpRequest)
        {
            if (httpRequest.StartsWith("GET"))
            {
                var lastIndex = httpRequest.IndexOf("HTTP/", StringComparison.Ordinal);
                if (lastIndex == -1)
                {
                    return null;
                }
                var trimmed = httpRequest.Substring(5, lastIndex - 6);
                // Only %20 is decoded; any other percent escape reaches the command parser as it
                // stands.
                return trimmed.Replace("%20", " ");
            }
            return null;
        }

        /// <summary>
        /// Handles a persistent connection: replies and optional device events go back on the same
        /// stream, and the loop ends when the peer closes with a zero-byte read or when the server
        /// is cancelled.
        /// </summary>
        private async Task HandleNormalCommunicationAsync(TcpClient client)
        {
            var stream = client.GetStream();
            // Events and responses are written one at a time, so their bytes never interleave.
            var writeLock = new SemaphoreSlim(1, 1);

            // Kept in a local so the same delegate can be removed in the finally below.
            EventHandler<ProtocolEventArgs> onEventReceived = async (sender, eventArgs) =>
            {
                // Events without an element are not forwarded.
                if (eventArgs.Element == null)
                {
                    return;
                }
                var formatted = RalretraFormatter.ConvertEventToJson(eventArgs, Formatting.Indented);
                var bytes = _encoding.GetBytes(formatted + Environment.NewLine);
                // Waits behind any reply being written, so an event lands between replies and
                // never inside one.
                await writeLock.WaitAsync();
                try
                {
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                }
                catch (Exception e)
                {
                    // The client may have gone; an exception here would end the process.
                    _logger.Error(e);
                }
                finally
                {
                    writeLock.Release();
                }
            };

            // Subscribed per client, so with events on, every Normal-mode client receives every
            // device event.
            if (_enableEvents)
            {
                _alleZo.AlleZoEventReceived += onEventReceived;
            }

            // The builder belongs to this client, so bodies from two clients never mix.
            var jsonStringBuilder = new StringBuilder(72000);
            try
            {
                var readBuffer = new byte[4096];
                var numReadBytes = await stream.ReadAsync(readBuffer, 0, readBuffer.Length, _cancel.Token);
                // Zero bytes means the peer closed its side, which ends the loop without error.
                while (!_cancel.Token.IsCancellationRequested && numReadBytes > 0)
                {
                    // The text of one read, trimmed, is one command; only SET and APPLY bodies are
                    // gathered from later reads.
                    var commandString = _encoding.GetString(readBuffer, 0, numReadBytes).Trim();
                    if (!string.IsNullOrEmpty(commandString))
                    {
                        string response;
                        if (commandString.StartsWith(NativeAttributesSetPrefix) || commandString.StartsWith(NativeAttributesApplyPrefix))
                        {
                            // APPLY maps to SetApply and SET maps to Set.
                            var setMethod = commandString.StartsWith(NativeAttributesApplyPrefix)
                                ? NativeAttributesSetMethod.SetApply
                                : NativeAttributesSetMethod.Set;
                            // The prefixes are removed so only the JSON body is collected.
                            jsonStringBuilder.Append(commandString.Replace(NativeAttributesSetPrefix, "").Replace(NativeAttributesApplyPrefix, ""));
                            // A large body can arrive in several segments, so reading goes on until
                            // its braces close.
                            while (stream.DataAvailable || !IsCompleteJson(jsonStringBuilder))
                            {
                                // Keeps reading while bytes wait in the socket or braces stay
                                // open; a zero read means the peer closed, and the body is used as
                                // collected.
                                var moreBytesRead = await stream.ReadAsync(readBuffer, 0, readBuffer.Length, _cancel.Token);
                                if (moreBytesRead == 0) break;
                                jsonStringBuilder.Append(_encoding.GetString(readBuffer, 0, moreBytesRead));
                            }
                            // The builder is cleared after each body so the next SET starts empty.
                            response = await HandleNativeAttributesSetCommandAsync(jsonStringBuilder.ToString(), setMethod);
                            jsonStringBuilder.Clear();
                        }
                        else
                        {
                            response = await HandleCommandStringAsync(commandString);
                        }

                        var writeBuffer = _encoding.GetBytes(response);
                        // Takes the same lock as the event handler before writing the reply.
                        await writeLock.WaitAsync(_cancel.Token);
                        try
                        {
                            await stream.WriteAsync(writeBuffer, 0, writeBuffer.Length, _cancel.Token);
                        }
                        finally
                        {
                            writeLock.Release();
                        }
                    }

                    // Reads the next command; an exception here or in the write leaves the loop
                    // and reaches AddClient, which logs it and closes the client.
                    numReadBytes = await stream.ReadAsync(readBuffer, 0, readBuffer.Length, _cancel.Token);
                }
            }
            finally
            {
                // Unsubscribing in the finally stops events from going to a closed stream,
                // whatever ended the loop.
                if (_enableEvents)
                {
                    _alleZo.AlleZoEventReceived -= onEventReceived;
                }
            }
        }

        /// <summary>
        /// True when every brace and bracket opened outside a string is closed again.
        /// </summary>
        private static bool IsCompleteJson(StringBuilder json)
        {
            // In {"a":"}"} the first brace brings depth to 1, the quoted brace is ignored, and the
            // last brace returns depth to 0, so the body is complete; {"a":[1,2 ends at depth 2
            // and is not. An empty builder, or text with no braces, counts as complete.
            var depth = 0;
            var inString = false;
            for (var i = 0; i < json.Length; i++)
            {
                var c = json[i];
                if (inString)
                {
                    // Skips the character after a backslash so an escaped quote does not end the
                    // string.
                    if (c == '\\') i++;
                    else if (c == '"') inString = false;
                }
                else if (c == '"') inString = true;
                else if (c == '{' || c == '[') depth++;
                else if (c == '}' || c == ']') depth--;
            }

            return depth <= 0 && !inString;
        }

        /// <summary>
        /// Bodies are applied through the main device's attribute handler with the chosen set
        /// method.
        /// </summary>
        private async Task<string> HandleNativeAttributesSetCommandAsync(string jsonString, NativeAttributesSetMethod setMethod)
        {
            try
            {
                List<RalretraAttribute> attributes;
                if (_useNewJsonFormat)
                {
                    // The new format is read against the parser's loaded model; the older format
                    // is first read into NativeAttributesJsonModel and then mapped onto the same
                    // model.
                    attributes = RalretraFormatter.DeserializeAttributes(jsonString, _alleZo.Parser.LoadedModel, true);
                }
                else
                {
                    var model = JsonConvert.DeserializeObject<NativeAttributesJsonModel>(jsonString);
                    attributes = RalretraServerHelper.ConvertToAttributes(_alleZo.Parser.LoadedModel, model);
                }
                var result = await RalretraServerHelper.SetNativeAttributesJsonAsync(
                    _alleZo.GetNativeAttributesHandler(), attributes, _cancel.Token, setMethod);
                return SerializeToJson(result);
            }
            catch (Exception e)
            {
                // Parse and set failures go back to the client as an ErrorResponse instead of
                // ending the connection.
                _logger.Error(e);
                return SerializeToJson(new ErrorResponse { Message = e.Message });
            }
        }

        /// <summary>
        /// Turns an interpreter result into reply JSON; a failed result becomes an ErrorResponse
        /// with its text before any type check.
        /// </summary>
        private string ParseExecutionResult(CommandExecutionResult result)
        {
            if (!result.Success)
            {
                return SerializeToJson(new ErrorResponse { Message = result.Text });
            }

            switch (result)
            {
                // Successful watch results in a list are converted together and appended after all
                // other entries, so output order can differ from input order; failed watches
                // become ErrorResponse entries in place.
                case ListExecutionResult listResult:
                    {
                        var output = new List<RalretraServerMessageResponse>();
                        var watchResults = new List<WatchCommandExecutionResult>();
                        foreach (var executionResult in listResult.ExecutionResults)
                        {
                            switch (executionResult)
                            {
                                case WatchCommandExecutionResult watchResult:
                                    if (watchResult.RalretraElement.ResponseResult != ResponseResult.Ok)
                                    {
                                        output.Add(new ErrorResponse
                                        {
                                            FamilyAndCommand = watchResult.RalretraElement.FamilyAndCommand,
                                            Message = watchResult.RalretraElement.Error,
                                            LatestExecutionTime = watchResult.GetFormattedTime()
                                        });
                                    }
                                    else
                                    {
                                        watchResults.Add(watchResult);
                                    }
                                    break;
                                case HelpCommandExecutionResult helpResult:
                                    // A help result ends the loop and is returned alone,
                                    // discarding entries already collected.
                                    return SerializeToJson(helpResult);
                                default:
                                    output.Add(new RalretraServerMessageResponse
                                    {
                                        ResponseResult = executionResult.Success ? ResponseResult.Ok : ResponseResult.Error,
                                        Message = executionResult.Text
                                    });
                                    break;
                            }
                        }
                        if (watchResults.Any())
                        {
                            output.AddRange(RalretraServerJsonModel.Convert(watchResults));
                        }
                        return SerializeToJson(output);
                    }
                case WatchCommandExecutionResult watchCommandExecutionResult:
                    // A single watch result is formatted from its element in the current JSON
                    // format.
                    return ConvertToFormattedJson(watchCommandExecutionResult.RalretraElement);
                default:
                    // Failures already returned above, so this branch only yields Ok.
                    return SerializeToJson(new RalretraServerMessageResponse
                    {
                        Message = result.Text,
                        ResponseResult = result.Success ? ResponseResult.Ok : ResponseResult.Error
                    });
            }
        }

        /// <summary>
        /// Only GetNodes() is recognised once the "[RalretraServer]:" prefix is removed; it returns
        /// one entry per linked node with its name, type and static id.
        /// </summary>
        private object HandleLegacyCommand(string commandString)
        {
            commandString = commandString.Replace("[RalretraServer]:", "");
            try
            {
                if (commandString == "GetNodes()")
                {
                    var nodeJsonModels = _alleZo.LinkHost.Nodes.Select(node => new NodeJsonModel
                    {
                        Name = node.Name, Type = node.Type, StaticId = node.StaticId == 0 ? null : node.StaticId
                    });

                    return nodeJsonModels;
                }

                return new ErrorResponse { Message = "Unknown internal command: " + commandString };
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return ErrorResponse.FromException(e);
            }
        }

        /// <summary>
        /// Element replies follow _useNewJsonFormat; only the older path goes through
        /// SerializeToJson and its trailing newline.
        /// </summary>
        private string ConvertToFormattedJson(RalretraElement ralretraElement)
        {
            if (_useNewJsonFormat)
            {
                return RalretraFormatter.ConvertElementToJson(ralretraElement, Formatting.Indented);
            }
            return SerializeToJson(RalretraServerJsonModel.Convert(ralretraElement));
        }

        private string ConvertToFormattedJson(NativeAttributeGetResult nativeAttributeGetResult)
        {
            // A failed get returns the handler's error text before any format is chosen.
            if (!nativeAttributeGetResult.Success)
            {
                return SerializeToJson(new ErrorResponse { Message = nativeAttributeGetResult.Error });
            }

            if (_useNewJsonFormat)
            {
                return RalretraFormatter.Serialize(nativeAttributeGetResult.Items, Formatting.Indented, AttributeJsonFormat.Default);
            }

            return SerializeToJson(NativeAttributesJsonModel.Convert(nativeAttributeGetResult));
        }
    }
}
