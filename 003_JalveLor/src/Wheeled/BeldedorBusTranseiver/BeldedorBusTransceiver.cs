/*
 * Runs a serial bus link on one SerialPort. Open selects the port named by Id, starts a reader
 * thread and raises Connected, and Close stops the reader, waits for a pending send, closes the
 * port and raises Disconnected. The reader passes byte chunks to a MessageFinder, whose events run
 * on that thread: node messages are raised again as BytesReceived, and a master request either
 * releases a waiting Send or gets an automatic no-request reply. In slave mode Send waits for a
 * master request, and it reports a repeated failure only once. The slave-mode and send-completed
 * events are static and shared by all instances.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Interfaces;

namespace JalveLor.Wheeled.BeldedorBusTranseiver
{
    public class BeldedorBusTransceiver : ISerialIO, ISerialComPort
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly SerialPort _serialPort;
        /// <summary>
        /// Static, so a set or reset by any instance affects all of them. While it is set, Send
        /// waits for a master request before it writes. It starts set and is cleared by test mode
        /// or by a 1500 ms wait that sees no request.
        /// </summary>
        private static ManualResetEvent _slaveModeManualResetEvent = new ManualResetEvent(true);
        /// <summary>
        /// Static, and reset for the span of a Send. Close waits on it so that a write in progress
        /// can finish before the port closes.
        /// </summary>
        private static ManualResetEvent _sendIsCompletedManualResetEvent = new ManualResetEvent(true);
        private string _id;
        /// <summary>
        /// Close and Open signal it to end the reader loop, and the reader resets it when it
        /// starts.
        /// </summary>
        private ManualResetEvent stopReadThread = new ManualResetEvent(false);
        /// <summary>
        /// Outcome of the last send. Each catch in Send compares against it, so a repeated failure
        /// of the same kind is logged and reported once, until a write succeeds.
        /// </summary>
        private SendStatus _sendStatus;
        private Thread _readThread;
        /// <summary>
        /// Milliseconds that Send waits for a master request before it drops slave mode.
        /// </summary>
        private readonly int masterRequestWaitTimeOut = 1500;
        /// <summary>
        /// OnMasterRequestReceived sets it on the reader thread to release a Send that is blocked
        /// in its wait.
        /// </summary>
        private AutoResetEvent _masterRequestReceivedAutoResetEvent = new AutoResetEvent(false);
        private readonly MessageFinder _messageFinder = new MessageFinder(_logger);
        private readonly Checksum _checksum = new Checksum();
        /// <summary>
        /// Non-null only while Send runs. OnMasterRequestReceived checks it and skips its automatic
        /// no-request reply, which leaves the slot to the pending message.
        /// </summary>
        private byte[] _slaveRequestToSend = null;


        public BeldedorBusTransceiver(int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            _serialPort = new SerialPort
            {
                BaudRate = baudRate,
                Parity = parity,
                DataBits = dataBits,
                StopBits = stopBits,
                ReadTimeout = 100,
                WriteTimeout = 1000,
                Handshake = Handshake.None,
            };

            // Write timeout in ms is the write buffer size divided by (baud / data bits), plus
            // 100. For example, a 2048-byte buffer at 19200 baud with 8 data bits gives 2048 /
            // 2400 = 0.853 s, so 853 + 100 = 953 ms. This value replaces the 1000 set above.
            _serialPort.WriteTimeout = (int)((_serialPort.WriteBufferSize / ((double)(baudRate) / dataBits)) * 1000) + 100;
            // These handlers run on the reader thread, because ReadDataThread is the caller of
            // MessageFinder.Add.
            _messageFinder.MessageFound += HandleMessage;
            _messageFinder.MasterRequestReceived += OnMasterRequestReceived;
            _messageFinder.MasterSetToTestMode += OnMasterSetToTestMode;
            _messageFinder.MasterRebooted += OnMasterRebooted;
        }

        public bool AutoDetectComPort { get; private set; }

        public event EventHandler<string> SerialPortNameChanged;
        public event EventHandler<byte[]> BytesReceived;

        private void FireBytesReceived(byte[] e)
        {
            BytesReceived?.Invoke(this, e);
        }

        private bool SelectedPortAvailable()
        {
            // Matches Id exactly and case-sensitively against the port names the system reports. A
            // null Id finds nothing and yields false.
            return SerialPort.GetPortNames().FirstOrDefault(s => s == Id) != null;
        }

        private void FireBytesSent(byte[] e)
        {
            BytesSent?.Invoke(this, e);
        }

        private void FirePortOpened(string port)
        {
            Connected?.Invoke(this, port);
        }

        private void FirePortFailedToOpen(string e)
        {
            PortFailedToOpen?.Invoke(this, e);
        }

        private void FirePortLost(string e)
        {
            PortLost?.Invoke(this, e);
        }

        public event EventHandler<byte[]> BytesSent;
        public event EventHandler<string> Connected;
        public event EventHandler<string> ConnectionFailed;
        public event EventHandler<string> Disconnected;
        public event EventHandler<string> PortInUse;
        public event EventHandler<string> PortFailedToOpen;
        public event EventHandler<string> PortLost;
        public event EventHandler<string> SendFailed;

        public bool IsPortPresent(string portName)
        {
            // An empty name counts as present. For any other name the check looks up Id rather
            // than portName, and an exception while listing ports gives false.
            if (portName == "") return true;
            try
            {
                return SelectedPortAvailable();
            }
            catch (Exception e)
            {
                _logger?.Error(e);
            }

            return false;
        }

        /// <summary>
        /// Reader loop that runs on its own thread and gets the SerialPort as its argument. Each
        /// pass blocks up to ReadTimeout (100 ms) for one byte, takes whatever else is already
        /// buffered and hands the chunk to MessageFinder, so parsing and all resulting events run
        /// here. A read timeout just loops again, which checks the stop event about every 100 ms. A
        /// closed port or any other exception ends the loop.
        /// </summary>
        private void ReadDataThread(object port)
        {
            var serialPort = port as SerialPort;

            var keepGoing = true;
            var readBytes = new List<byte>();

            if (serialPort != null)
            {
                // Cleared at start, so that a stop signal left from a previous reader does not end
                // this one at once.
                stopReadThread.Reset();
                do
                {
                    try
                    {
                        // The list is reused on every pass, and MessageFinder.Add copies its
                        // contents before the next Clear.
                        readBytes.Clear();

                        if (serialPort.IsOpen)
                        {
                            // ReadByte returns -1 only at end of stream. If no byte arrives within
                            // ReadTimeout it throws TimeoutException instead.
                            var data = serialPort.ReadByte();
                            if (-1 != data)
                            {
                                readBytes.Add((byte)data);

                                // Takes the bytes already waiting, so a frame usually reaches
                                // MessageFinder in few chunks. Frames split across passes are
                                // joined again there.
                                var bytesToRead = serialPort.BytesToRead;
                                if (bytesToRead > 0)
                                {
                                    var bytes = new byte[bytesToRead];
                                    serialPort.Read(bytes, 0, bytes.Count());
                                    readBytes.AddRange(bytes);
                                }

                                _logger?.Trace("Received: {0}", ByteArrayToString(readBytes.ToArray()));
                                // An exception thrown by a MessageFinder handler, such as the
                                // rethrow in OnMasterRequestReceived, lands in the catch-all below
                                // and stops the reader.
                                _messageFinder.Add(readBytes);
                            }
                        }
                        else
                        {
                            keepGoing = false;
                        }
                    }
                    catch (InvalidOperationException e)
                    {
                        _logger?.Error(e);
                        keepGoing = false;
                    }
                    catch (TimeoutException)
                    {
                        //no need to use logger if time out...
                    }
                    catch (Exception e)
                    {
                        _logger?.Error(e);
                        keepGoing = false;
                    }
                } while (!stopReadThread.WaitOne(0) & keepGoing);
            }
        }

        /// <summary>
        /// Stops the reader, joining it for up to 200 ms, then waits up to WriteTimeout + 2000 ms
        /// for a send in progress, closes the port and asks MessageFinder to drop partial data.
        /// Disconnected is raised in the finally block, so it fires even when a step throws.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_readThread != null)
                {
                    stopReadThread.Set();
                    _readThread?.Join(2 * _serialPort.ReadTimeout);
                    _readThread = null;
                }

                if (_serialPort.IsOpen)
                {
                    //WAIT unless an command has been sent successfully or timeout
                    _sendIsCompletedManualResetEvent.WaitOne(_serialPort.WriteTimeout + 2000);
                    _serialPort.Close();
                }
                else
                {
                    FireDisconnected("SerialIO closed");
                }

                // Only sets a flag. The buffers are cleared at the start of the next Add, on the
                // reader thread of the next Open.
                _messageFinder.Reset();
            }
            catch (Exception e)
            {
                _logger?.Error(e);
            }
            finally
            {
                FireDisconnected("SerialIO closed");
            }
        }

        /// <summary>
        /// Terminate disposes this instance's request event, so it is rebuilt before reopening.
        /// </summary>
        private void OpenSafeHandles()
        {
            if (_masterRequestReceivedAutoResetEvent.SafeWaitHandle.IsClosed)
                _masterRequestReceivedAutoResetEvent = new AutoResetEvent(false);

            if (_slaveModeManualResetEvent.SafeWaitHandle.IsClosed)
                _slaveModeManualResetEvent = new ManualResetEvent(true);

            if (_sendIsCompletedManualResetEvent.SafeWaitHandle.IsClosed)
                _sendIsCompletedManualResetEvent = new ManualResetEvent(true);
        }

        public void Terminate()
        {
            Close();

            // The slave-mode and send-completed events are static and shared with the other
            // instances, so only this instance's own event is disposed.
            _masterRequestReceivedAutoResetEvent?.Dispose();
        }

        /// <summary>
        /// Runs Open on the thread pool. The token can only stop Open from starting, and any
        /// exception, including cancellation, is logged and returns false.
        /// </summary>
        public async Task<bool> OpenAsync(CancellationToken cancel)
        {
            try
            {
                return await Task.Run(() => Open(), cancel).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger?.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Opens the port named by Id and starts a fresh reader. It returns whether the port is
        /// open at the end, and reports failures through events instead of throwing them.
        /// </summary>
        public bool Open()
        {
            try
            {
                // If the system does not list the name, PortLost is raised rather than
                // PortFailedToOpen, and nothing else changes.
                if (!SelectedPortAvailable())
                {
                    FirePortLost(Id);
                    return false;
                }

                // Terminate may have disposed the request event, so it is rebuilt here before any
                // handler or Send can use it.
                OpenSafeHandles();

                // Stops any old reader before the port is touched, so that two threads never read
                // it at once.
                if (_readThread != null)
                {
                    stopReadThread.Set();
                    _readThread?.Join(2 * _serialPort.ReadTimeout);
                    _readThread = null;
                }

                // SerialPort does not allow PortName to change while the port is open. A port open
                // under another name is therefore closed first, and it is renamed only while
                // closed.
                if (_serialPort.IsOpen && _serialPort.PortName != Id)
                    _serialPort.Close();
                if (!_serialPort.IsOpen)
                    _serialPort.PortName = Id;
                _logger.Trace("Open serial port: {0}", Id);

                if (!_serialPort.IsOpen)
                {
                    //Open port if it isn't open
                    _serialPort.Open();
                    _logger?.Debug(_serialPort.PortName + " been opened");
                }

                // Drops stale bytes left in the driver buffers, so neither an old partial frame
                // nor an old outgoing message is handled.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();

                // The reader starts only after the buffers are cleared.
                _readThread = new Thread(ReadDataThread);
                _readThread.Start(_serialPort);
                _logger?.Trace("Serial port " + Id + " opened successfully");
                FirePortOpened(Id);
            }
            catch (InvalidOperationException e)
            {
                _logger?.Trace(e);
                Close();
                FirePortFailedToOpen(Id);
            }
            catch (UnauthorizedAccessException e)
            {
                // Here the port could not be opened for access, for example while another process
                // holds it. Clearing Id raises SerialPortNameChanged with an empty string.
                _logger?.Trace(e);
                FirePortFailedToOpen(Id);
                FirePortInUse(Id);
                Id = string.Empty;
            }
            catch (Exception e)
            {
                _logger?.Trace(e);
                Close();
                FirePortFailedToOpen(Id);
            }

            return _serialPort.IsOpen;
        }

        /// <summary>
        /// Sets the name directly, so unlike the Id setter it raises no SerialPortNameChanged.
        /// </summary>
        public void Init(string portName = "")
        {
            _id = portName;
            AutoDetectComPort = false;
        }

        public string Id
        {
            get => _id;
            // An unchanged value is ignored. A new value is logged and raises
            // SerialPortNameChanged but does not reopen the port; the next Open uses it.
            set
            {
                if (value == _id) return;
                _id = value;
                _logger?.Info("Com port name changed to: {0}", _id);
                FireSerialPortNameChanged(value);
            }
        }

        public bool BreakState
    {
        get => _serialPort.BreakState;
        set => _serialPort.BreakState = value;
    }

    public int BaudRate
    {
        get => _serialPort.BaudRate;
        // Only the five listed rates are accepted. Any other rate is logged and throws
        // ArgumentOutOfRangeException, and the port is left unchanged.
        set
        {
            switch (value)
            {
                case 19200:
                case 38400:
                case 57600:
                case 115200:
                case 230400:
                    _serialPort.BaudRate = value;
                    break;
                default:
                    _logger?.Error($"BeldedorBus Transceiver doesn't support Baudrate: {value}");
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

        public string Parity
        {
            get => _serialPort.Parity.ToString();
            // The getter returns the enum name, and the setter accepts only the exact,
            // case-sensitive string "None", so the getter's output can be passed back in.
            set
            {
                if (value == "None")
                {
                    _serialPort.Parity = System.IO.Ports.Parity.None;
                    return;
                }

                _logger?.Error("BeldedorBus Transceiver doesn't support Parity: " + value);
                throw new ArgumentOutOfRangeException();
            }
        }

        public string StopBits
        {
            get => _serialPort.StopBits.ToString();
            // Same scheme as Parity: only the exact string "One" is accepted.
            set
            {
                if (value == "One")
                {
                    _serialPort.StopBits = System.IO.Ports.StopBits.One;
                    return;
                }

                _logger?.Error("BeldedorBus Transceiver doesn't support StopBits: " + value);
                throw new ArgumentOutOfRangeException();
            }
        }

        public int DataBits
        {
            get => _serialPort.DataBits;
            // Only 8 is applied. Any other value is ignored without an error, unlike in the other
            // setters.
            set
            {
                if (value == 8)
                {
                    _serialPort.DataBits = value;
                }
            }
        }

        /// <summary>
        /// Raises SendFailed only when the last status was Ok, then marks it Failed, so at most one
        /// SendFailed follows each successful send.
        /// </summary>
        private void FireSendFailed(string e)
        {
            if (_sendStatus != SendStatus.Ok) return;
            _sendStatus = SendStatus.Failed;
            SendFailed?.Invoke(this, e);
        }

        private void FirePortInUse(string e)
        {
            PortInUse?.Invoke(this, e);
        }

        private void FireSerialPortNameChanged(string e)
        {
            SerialPortNameChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Formats bytes as upper-case hex pairs, each followed by a space; for example, {0x7F,
        /// 0x0A} gives "7F 0A ".
        /// </summary>
        private string ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
            {
                hex.AppendFormat("{0:X2} ", b);
            }

            return hex.ToString();
        }

        /// <summary>
        /// Runs on the reader thread for each master request that passes the checksum. It sets
        /// slave mode and releases a Send that is waiting in its 1500 ms window. When no Send is in
        /// progress and the port is open, it answers at once with a no-request frame.
        /// </summary>
        private void OnMasterRequestReceived(object sender, byte[] requestMsg)
        {
            try
            {
                _slaveModeManualResetEvent.Set();
                _logger?.Trace("State Machine: event received, hence slave mode activated");
                _masterRequestReceivedAutoResetEvent.Set();

                if (_slaveRequestToSend == null && _serialPort.IsOpen)
                {
                    // requestMsg[1] selects the command: 1 selects noRequest and any other value
                    // selects noRequestVoltron.
                    byte cmd = (requestMsg[1] == 1) ? MessageFinder.noRequest : MessageFinder.noRequestVoltron;
                    // Request below formed to return no response to interrupt any sent command send from one module to another
                    List<byte> msgBytes = new List<byte> {
                            requestMsg[1], MessageFinder.serviceDevice, cmd, 0, 0, 0
                        };

                    // The checksum covers only the six body bytes, and the markers are added
                    // afterwards. The frame on the wire is startOfFrame, requestMsg[1],
                    // serviceDevice, cmd, 0, 0, 0, CB0, CB1, endOfFrame.
                    UInt16 checksum = 0;
                    _checksum.CalcCheckSum(msgBytes.ToArray(), msgBytes.Count, ref checksum);
                    byte CB0;
                    byte CB1;
                    // CB0 and CB1 bring the sum over the body plus the check bytes to zero, which
                    // is the test MessageFinder applies to incoming frames.
                    _checksum.CalCheckBytes(checksum, out CB0, out CB1);
                    msgBytes.Insert(0, MessageFinder.startOfFrame);
                    msgBytes.Add(CB0);
                    msgBytes.Add(CB1);

                    msgBytes.Add(MessageFinder.endOfFrame);
                    _serialPort.Write(msgBytes.ToArray(), 0, msgBytes.Count);
                    _logger?.Trace("NoRequest Command : " + ByteArrayToString(msgBytes.ToArray()));
                }
            }
            catch (Exception e)
            {
                _logger?.Error(e);
                // The exception is thrown again into MessageFinder and from there into
                // ReadDataThread, whose catch-all logs it and ends the reader.
                throw e;
            }
        }

        /// <summary>
        /// Test mode clears the shared slave-mode flag, so later Sends write at once without
        /// waiting for a master request.
        /// </summary>
        private void OnMasterSetToTestMode(object sender, EventArgs e)
        {
            try
            {
                _slaveModeManualResetEvent.Reset();
                _logger?.Trace("State Machine: Test Mode, hence slave mode de activated");
            }
            catch (Exception ex)
            {
                _logger?.Error(ex);
            }
        }

        /// <summary>
        /// A reboot sets slave mode again, so the next Send waits for a master request.
        /// </summary>
        private void OnMasterRebooted(object sender, EventArgs e)
        {
            try
            {
                _slaveModeManualResetEvent.Set();
                _logger?.Trace("State Machine: Rebooted, hence slave mode activated");
            }
            catch (Exception ex)
            {
                _logger?.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Subscriber exceptions are logged and swallowed here so that they do not end the reader
        /// thread.
        /// </summary>
        private void HandleMessage(object sender, byte[] message)
        {
            try
            {
                FireBytesReceived(message);
            }
            catch (Exception e)
            {
                _logger?.Error(e);
            }
        }

        /// <summary>
        /// Blocking send. In slave mode it first waits up to 1500 ms for a master request and then
        /// writes. If no request comes, slave mode is cleared, and later sends skip the wait until
        /// a master request or a reboot sets it again. Only TimeoutException is thrown on; other
        /// failures are reported through events and the status field.
        /// </summary>
        public void Send(byte[] message)
        {
            // A null message throws here, before the try block, so none of the catches below see
            // it.
            _slaveRequestToSend = new byte[message.Count()];
            try
            {
                Array.Copy(message, 0, _slaveRequestToSend, 0, message.Length);
                _sendIsCompletedManualResetEvent.Reset();
                if (_slaveModeManualResetEvent.WaitOne(0))
                {
                    // Reset before the wait, so that a master request seen before this Send cannot
                    // release it; only a request that arrives during the wait counts.
                    _masterRequestReceivedAutoResetEvent.Reset();
                    _logger?.Trace("State Machince: Wait state");
                    if (!_masterRequestReceivedAutoResetEvent.WaitOne(masterRequestWaitTimeOut))
                    {
                        _slaveModeManualResetEvent.Reset();
                        _logger?.Trace($"State Machine: Event not raised in {masterRequestWaitTimeOut} ms, hence slave mode de activated");
                    }
                }

                // Reached after a master request, after the wait expired, or at once when slave
                // mode is not set.
                _serialPort.Write(message, 0, message.Length);
                _sendIsCompletedManualResetEvent.Set();
                _logger?.Trace("Send: {0}", ByteArrayToString(message));
                // Ok re-arms SendFailed and the once-per-kind logging in the catches below.
                _sendStatus = SendStatus.Ok;
                FireBytesSent(message);
                _slaveRequestToSend = null;
            }
            catch (TimeoutException e)
            {
                if (_sendStatus != SendStatus.Timeout)
                {
                    _logger?.Error(e);
                    FireSendFailed(e.Message.Trim());
                }

                _sendStatus = SendStatus.Timeout;
                // A timeout is the only failure passed on to the caller.
                throw;
            }
            catch (IOException e)
            {
                if (_sendStatus != SendStatus.IOException)
                {
                    _logger?.Error(e);
                    FirePortFailedToOpen(Id);
                    FireSendFailed(e.Message.Trim());
                    // Set before Close, because Close waits on this event and would otherwise wait
                    // out its whole timeout.
                    _sendIsCompletedManualResetEvent?.Set();
                    Close();
                }

                _sendStatus = SendStatus.IOException;
            }
            catch (InvalidOperationException e)
            {
                // InvalidOperationException, for example on a write to a closed port, shares the
                // IOException status, so after one of them the other is not reported again.
                if (_sendStatus != SendStatus.IOException)
                {
                    FireDisconnected(e.Message);
                }

                _sendStatus = SendStatus.IOException;
            }
            catch (Exception e)
            {
                if (_sendStatus != SendStatus.AnyException)
                {
                    _logger?.Error(e);
                    FireSendFailed(e.Message.Trim());
                }

                _sendStatus = SendStatus.AnyException;
            }
            finally
            {
                // Cleared on every path, so that a later master request gets its automatic reply
                // again.
                _slaveRequestToSend = null;
            }
        }

        public async Task SendAsync(byte[] message, CancellationToken cancellationToken)
        {
            await Task.Yield();
            throw new NotImplementedException();
        }

        protected virtual void FireDisconnected(string e)
        {
            Disconnected?.Invoke(this, e);
        }

        public override string ToString()
        {
            // The port name while the port is open, otherwise an empty string.
            return _serialPort.IsOpen ? _serialPort.PortName ?? "" : string.Empty;
        }
    }
}
