/*
 * Drives a System.IO.Ports serial port as serial IO. The constructor picks a port enumerator,
 * configures the port and starts two workers: a read thread that blocks on the open port's stream
 * and queues each chunk, and a task that drains the queue and raises BytesReceived, so subscribers
 * never run on the read thread. Open takes the port from Init's name or auto-detects it, either by
 * probing each port with the detect message or by matching device descriptions, and then opens it.
 * Send and SendAsync remember the last failure kind so a repeating failure is reported once, and
 * I/O failures close the port. Terminate stops both workers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Interfaces;

namespace JalveLor.SerialComWrapper
{
    public class Transceiver : IOutLimitedSerialIO, ISerialComPort
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// When non-null, auto-detection writes this message to every available port and accepts
        /// the first matching reply. ProbeComPorts reads its first two bytes.
        /// </summary>
        private readonly byte[] _detectSerialPortMessage;
        /// <summary>
        /// When true, Close leaves the read thread idling until the port reopens. When false, Close
        /// replaces the thread through ResetReadThread.
        /// </summary>
        private readonly bool _reuseReadThread;
        private readonly IComPortEnumerator _comPortEnumerator;
        private readonly SerialPort _serialPort;
        private string _id;
        /// <summary>
        /// Set by the first SendFailed and cleared by any successful send, so SendFailed fires at
        /// most once per run of failures.
        /// </summary>
        private bool _sendFailedMode;
        /// <summary>
        /// Holds Ok or the kind of the last send failure. A failure of the same kind as the
        /// previous one skips logging, events and Close.
        /// </summary>
        private SendStatus _sendStatus;
        /// <summary>
        /// Makes an overlapping SearchForPort call return an empty name instead of probing again.
        /// </summary>
        private bool _searchLock;
        /// <summary>
        /// Captured by OpenAsync. A direct Open call keeps whichever token was stored last, which
        /// is initially none.
        /// </summary>
        private CancellationToken _openCancellationToken;
        private CancellationTokenSource _readThreadCancellationTokenSource;
        private Thread _readThread;
        private readonly CancellationTokenSource _closeHandle = new();
        private readonly ConcurrentQueue<byte[]> _receivedByteArrays = new();
        /// <summary>
        /// Starts at 1, so the delivery loop's first wait passes at once. Each enqueue adds one
        /// count, while one wake drains the whole queue, so any extra wakes simply find the queue
        /// empty.
        /// </summary>
        private readonly SemaphoreSlim _receivedBytesSignal = new(1);
        /// <summary>
        /// Set by Init. While it is non-blank, the Id setter ignores every change, which pins the
        /// port name through Close and through failed opens.
        /// </summary>
        private string _overrideId = string.Empty;

        public Transceiver(int baudRate, Parity parity, int dataBits, StopBits stopBits,
            bool rtsEnable, byte[] detectSerialPortMessage,
            IComPortEnumerator comPortEnumerator = null, bool reuseReadThread = true)
        {
            _detectSerialPortMessage = detectSerialPortMessage;
            _reuseReadThread = reuseReadThread;
            _comPortEnumerator = comPortEnumerator;

            // Without an injected enumerator, only Windows gets a real one. On other platforms,
            // auto-detection and the availability check in Open depend on NoComPortEnumerator.
            if (_comPortEnumerator == null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    _comPortEnumerator = new WindowsComPortEnumerator("");
                }
                else
                {
                    _logger.Warn("Selected NoComPortEnumerator due to running on non-Windows platform");
                    _comPortEnumerator = new NoComPortEnumerator();
                }
            }

            _logger.Trace("Using implementation of IComPortEnumerator: " + _comPortEnumerator.GetType().Name);

            // The infinite read timeout lets the read thread block until data arrives. The 1000 ms
            // write timeout also bounds the CTS wait in Send.
            _serialPort = new SerialPort
            {
                BaudRate = baudRate,
                Parity = parity,
                DataBits = dataBits,
                StopBits = stopBits,
                ReadTimeout = SerialPort.InfiniteTimeout,
                WriteTimeout = 1000,
                RtsEnable = rtsEnable
            };
            // The flag raises RTS on the port and turns on Send's CTS wait.
            RtsEnable = rtsEnable;

            // The read thread starts here, before any port is open, and polls every 100 ms until
            // Open succeeds.
            ResetReadThread();
            StartBytesReceivedTask();
        }

        public event EventHandler<string> SerialPortNameChanged;
        public event EventHandler<byte[]> BytesReceived;
        public event EventHandler<byte[]> BytesSent;
        public event EventHandler<string> Connected;
        public event EventHandler<string> ConnectionFailed;
        public event EventHandler<string> Disconnected;
        public event EventHandler<string> PortInUse;
        public event EventHandler<string> PortFailedToOpen;
        public event EventHandler<string> PortLost;
        public event EventHandler<string> SendFailed;

        public bool BreakState
        {
            get => _serialPort.BreakState;
            set => _serialPort.BreakState = value;
        }

        public int WriteTimeout
        {
            get => _serialPort.WriteTimeout;
            set => _serialPort.WriteTimeout = value;
        }

        public int ReadTimeout
        {
            get => _serialPort.ReadTimeout;
            set => _serialPort.ReadTimeout = value;
        }

        public int BaudRate
        {
            get => _serialPort.BaudRate;
            set => _serialPort.BaudRate = value;
        }

        public string Parity
        {
            get => _serialPort.Parity.ToString();
            // Only the five exact enum names are accepted. Any other string leaves the current
            // parity unchanged.
            set
            {
                switch (value)
                {
                    case "None":
                        _serialPort.Parity = System.IO.Ports.Parity.None;
                        break;
                    case "Even":
                        _serialPort.Parity = System.IO.Ports.Parity.Even;
                        break;
                    case "Space":
                        _serialPort.Parity = System.IO.Ports.Parity.Space;
                        break;
                    case "Mark":
                        _serialPort.Parity = System.IO.Ports.Parity.Mark;
                        break;
                    case "Odd":
                        _serialPort.Parity = System.IO.Ports.Parity.Odd;
                        break;
                }
            }
        }

        public string StopBits
        {
            get => _serialPort.StopBits.ToString();
            set
            {
                // Unrecognised names are ignored and leave the current stop bits in place.
                switch (value)
                {
                    case "None":
                        _serialPort.StopBits = System.IO.Ports.StopBits.None;
                        break;
                    case "One":
                        _serialPort.StopBits = System.IO.Ports.StopBits.One;
                        break;
                    case "OnePointFive":
                        _serialPort.StopBits = System.IO.Ports.StopBits.OnePointFive;
                        break;
                    case "Two":
                        _serialPort.StopBits = System.IO.Ports.StopBits.Two;
                        break;
                }
            }
        }

        public int DataBits
        {
            get => _serialPort.DataBits;
            set => _serialPort.DataBits = value;
        }

        public string Id
        {
            get => _id;
            set
            {
                // Init writes _id directly, so a pinned name is set without raising
                // SerialPortNameChanged.
                if (!string.IsNullOrWhiteSpace(_overrideId))
                {
                    //do not change name when the serial port is overridden
                    return;
                }

                if (value != _id)
                {
                    _id = value;
                    _logger.Info("Com port name changed to: {0}", _id);
                    FireSerialPortNameChanged(value);
                }
            }
        }

        public int MaxOutstandingBytes => 200;

        public bool RtsEnable { get; set; }

        /// <summary>
        /// Starts true. Init turns it off whenever it receives a non-empty port name.
        /// </summary>
        public bool AutoDetectComPort { get; private set; } = true;

        protected SerialPort SerialPort => _serialPort;

        public bool IsPortPresent(string portName)
        {
            // An empty name counts as present. An enumerator exception is logged and the port is
            // reported absent.
            if (portName == "") return true;

            try
            {
                return _comPortEnumerator.IsComPortPresent(portName);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }

            return false;
        }

        public virtual void Close()
        {
            // Disconnected is raised whether or not the port was open, so callers get the event on
            // every Close.
            if (!_serialPort.IsOpen)
            {
                // Clearing Id lets the next Open auto-detect again. When an Init name is set, the
                // setter ignores this and the name stays.
                Id = "";
                FireDisconnected("SerialIO closed");
                return;
            }

            _logger.Info("Transceiver.Close()");
            try
            {
                _serialPort.Close();
                Id = "";

                if (!_reuseReadThread) ResetReadThread();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            finally
            {
                FireDisconnected("SerialIO closed");
            }
        }

        public void Terminate()
        {
            // Cancelling _closeHandle ends the delivery task's wait. Cancelling the read token
            // stops the read loop after its current read. The serial port itself is not closed
            // here.
            if (!_closeHandle.IsCancellationRequested) _closeHandle.Cancel();
            if (!_readThreadCancellationTokenSource.IsCancellationRequested) _readThreadCancellationTokenSource.Cancel();
            _readThreadCancellationTokenSource.Dispose();
            _closeHandle.Dispose();
            _receivedBytesSignal.Dispose();
        }

        public async Task<bool> OpenAsync(CancellationToken cancel)
        {
            _openCancellationToken = cancel;
            try
            {
                // If the token is already cancelled before the task starts, this throws and
                // becomes a false result. Any exception that escapes Open also becomes false.
                return await Task.Run(Open, cancel).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return false;
            }
        }

        public virtual bool Open()
        {
            try
            {
                // This check may run auto-detection and change Id, so the PortName assignment
                // below uses the detected name.
                if (!SelectedPortAvailable())
                {
                    // Raised with the current Id, which is empty after a failed detection.
                    FirePortLost(Id);
                    return false;
                }

                // A port that is already open returns true with no Connected event.
                if (_serialPort.IsOpen)
                {
                    _logger.Debug(_serialPort.PortName + " already open.");
                    return true;
                }

                _serialPort.PortName = Id;

                _logger.Trace("Open serial port: {0}", _id);

                _serialPort.Open();

                // Drops anything buffered before this open, so the read thread only delivers data
                // that arrives afterwards.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
                _logger.Info("Serial port " + _id + " opened successfully");
                FirePortOpened(Id);
            }
            catch (InvalidOperationException e)
            {
                _logger.Trace(e);
                Close();
                FirePortFailedToOpen(Id);
            }
            catch (UnauthorizedAccessException e)
            {
                // SerialPort throws this when the port is already held elsewhere, so this path
                // reports the port as in use. It also clears Id so the next Open can auto-detect
                // another port, unless an Init name pins it.
                _logger.Trace(e);
                FirePortFailedToOpen(Id);
                FirePortInUse(Id);
                Id = string.Empty;
            }
            catch (Exception e)
            {
                _logger.Trace(e);
                Close();
                FirePortFailedToOpen(Id);
            }

            // Every path ends here, so the result is simply whether the port is open now.
            return _serialPort.IsOpen;
        }

        public void Init(string portName = "")
        {
            // Both fields are written directly, so no SerialPortNameChanged is raised. An empty
            // name removes the pin and enables auto-detection.
            _overrideId = portName;
            _id = portName;

            if (!string.IsNullOrEmpty(_id))
            {
                // Closing the current port makes the next Open use the new name. It also raises
                // Disconnected.
                Close();
            }

            AutoDetectComPort = string.IsNullOrEmpty(portName);
        }

        /// <summary>
        ///     Send data to serial port. The send is best effort but no error is reported
        ///     as the system is designed to handle lost packets.
        /// </summary>
        /// <param name="message">Packet to send</param>
        public async Task SendAsync(byte[] message, CancellationToken cancellationToken)
        {
            try
            {
                // Unlike Send, there is no CTS wait here and a timeout is not rethrown.
                await _serialPort.BaseStream.WriteAsync(message, 0, message.Length, cancellationToken);

                if (!JalveLorFeature.RedactSensitiveDataFromLogs)
                {
                    _logger.Trace("Send: {0}", ByteArrayToString(message));
                }
                _sendFailedMode = false;
                _sendStatus = SendStatus.Ok;
                FireBytesSent(message);
            }
            catch (IOException e)
            {
                // The first IOException in a row logs, raises PortFailedToOpen and SendFailed, and
                // closes the port. Later ones in the same run only keep the status.
                if (_sendStatus != SendStatus.IOException)
                {
                    _logger.Error(e);
                    FirePortFailedToOpen(Id);
                    FireSendFailed(e.Message.Trim());

                    Close();
                }
                _sendStatus = SendStatus.IOException;
            }
            catch (ObjectDisposedException e)
            {
                if (_sendStatus != SendStatus.ObjectDisposedException)
                {
                    _logger.Error(e);
                    FirePortFailedToOpen(Id);
                    FireSendFailed(e.Message.Trim());

                    Close();
                }
                _sendStatus = SendStatus.ObjectDisposedException;
            }
            catch (InvalidOperationException e)
            {
                // BaseStream throws this while the port is closed. It shares the IOException
                // status, so once an IOException has closed the port, later sends that find it
                // closed raise no further Disconnected. For example, an IOException followed by
                // two sends on the closed port gives one Close and one Disconnected.
                if (_sendStatus != SendStatus.IOException) FireDisconnected(e.Message);
                _sendStatus = SendStatus.IOException;
            }
            catch (Exception e)
            {
                // Any other failure is only logged and raised as SendFailed, once per run, and the
                // port stays open.
                if (_sendStatus != SendStatus.AnyException)
                {
                    _logger.Error(e);
                    FireSendFailed(e.Message.Trim());
                }

                _sendStatus = SendStatus.AnyException;
            }
        }

        /// <summary>
        ///     Send data to serial port. The send is best effort, but in contrast to the SendAsync API,
        ///     it throws an exception when the write times out.
        /// </summary>
        /// <param name="message">Packet to send</param>
        /// <exception cref="TimeoutException">Thrown when write fails or takes to long</exception>
        public void Send(byte[] message)
        {
            try
            {
                // The CTS wait needs both this class's RtsEnable flag and the port's own
                // RtsEnable.
                if (RtsEnable && _serialPort.RtsEnable)
                {
                    var timeout = _serialPort.WriteTimeout;
                    // Polls CTS every 10 ms until WriteTimeout is used up. With the default 1000
                    // ms, that is at most 100 polls, about one second.
                    for (; !_serialPort.CtsHolding && timeout > 0; timeout -= 10) Thread.Sleep(10);

                    if (!_serialPort.CtsHolding)
                        throw new TimeoutException(
                            "Timed out while waiting for CTS (clear to send) to be raised.");
                }
                
                _serialPort.Write(message, 0, message.Length);
                
                if (!JalveLorFeature.RedactSensitiveDataFromLogs)
                {
                    _logger.Trace("Send: {0}", ByteArrayToString(message));
                }
                
                _sendFailedMode = false;
                _sendStatus = SendStatus.Ok;
                FireBytesSent(message);
            }
            catch (TimeoutException e)
            {
                // A timeout is the only send failure rethrown to the caller. The log entry and
                // SendFailed still happen only once per run of timeouts.
                if (_sendStatus != SendStatus.Timeout)
                {
                    _logger.Error(e);
                    FireSendFailed(e.Message.Trim());
                }
                _sendStatus = SendStatus.Timeout;
                throw;
            }
            catch (IOException e)
            {
                if (_sendStatus != SendStatus.IOException)
                {
                    _logger.Error(e);
                    FirePortFailedToOpen(Id);
                    FireSendFailed(e.Message.Trim());

                    Close();
                }
                _sendStatus = SendStatus.IOException;
            }
            catch (ObjectDisposedException e)
            {
                if (_sendStatus != SendStatus.ObjectDisposedException)
                {
                    _logger.Error(e);
                    FirePortFailedToOpen(Id);
                    FireSendFailed(e.Message.Trim());

                    Close();
                }
                _sendStatus = SendStatus.ObjectDisposedException;
            }
            catch (InvalidOperationException e)
            {
                if (_sendStatus != SendStatus.IOException) FireDisconnected(e.Message);
                _sendStatus = SendStatus.IOException;
            }
            catch (Exception e)
            {
                if (_sendStatus != SendStatus.AnyException)
                {
                    _logger.Error(e);
                    FireSendFailed(e.Message.Trim());
                }

                _sendStatus = SendStatus.AnyException;
            }
        }

        public override string ToString()
        {
            // Reports the port name only while the port is open, and an empty string otherwise.
            return _serialPort.IsOpen ? _serialPort.PortName ?? "" : string.Empty;
        }

        protected virtual void FireDisconnected(string e)
        {
            Disconnected?.Invoke(this, e);
        }

        protected virtual void ResetReadThread()
        {
            // The old thread exits after its current read returns and it finds its token
            // cancelled.
            if (_readThreadCancellationTokenSource is { IsCancellationRequested: false })
            {
                _readThreadCancellationTokenSource.Cancel();
            }

            _readThreadCancellationTokenSource = new CancellationTokenSource();
            _readThread = new Thread(() =>
            {
                try
                {
                    // The token is read when the thread starts running, from the field assigned
                    // just above.
                    var token = _readThreadCancellationTokenSource.Token;

                    while (!token.IsCancellationRequested)
                    {
                        Read(token);
                        Thread.Yield();
                    }
                }
                catch (ThreadInterruptedException e)
                {
                    _logger.Warn(e);
                }
                catch (ThreadAbortException e)
                {
                    // Logged only when the thread was meant to be reused. With reuseReadThread
                    // false, the abort ends the thread silently.
                    if (_reuseReadThread)
                    {
                        _logger.Error("Got ThreadAbortException despite Transceiver being set to reuse the read thread");
                        _logger.Error(e);    
                    }
                }
            }) { IsBackground = true, Name = "COM port read thread" };
            _readThread.Start();
        }

        protected void FireBytesReceived(byte[] e)
        {
            // Enqueueing before releasing guarantees the woken loop finds the item. Because the
            // method is protected, subclasses can also feed data through it.
            _receivedByteArrays.Enqueue(e);
            _receivedBytesSignal.Release();
        }

        private void StartBytesReceivedTask()
        {
            Task.Run(async () =>
            {
                try
                {
                    // Each pass raises BytesReceived for every queued chunk in arrival order and
                    // then waits for the signal. Cancellation by Terminate makes the wait throw,
                    // which ends the loop through the outer catch and is logged as a failure.
                    while (!_closeHandle.IsCancellationRequested)
                    {
                        //Invoke a callback for all byte arrays that exists
                        while (_receivedByteArrays.TryDequeue(out var byteArray))
                        {
                            try
                            {
                                BytesReceived?.Invoke(this, byteArray);
                            }
                            catch (Exception e)
                            {
                                //We will loose some bytes but should not terminate the whole thread here
                                _logger.Error("Failed invoking BytesReceived");
                                _logger.Error(e);
                            }
                        }

                        //Wait for new bytes arrays to be available
                        await _receivedBytesSignal.WaitAsync(_closeHandle.Token);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("BytesReceived background task failed");
                    _logger.Error(e);
                }
            }, _closeHandle.Token);
        }

        private bool SelectedPortAvailable()
        {
            // Detection runs only when it is enabled, Id is blank and no port is open, so an
            // existing choice is never replaced here.
            if (AutoDetectComPort && string.IsNullOrWhiteSpace(Id) &&
                !_serialPort.IsOpen)
            {
                //Only auto detect port if Id and port is not assigned and open
                Id = PreferredComPort();
            }

            // Matching ignores case, so an Id of "com3" matches a listed "COM3". A name that is
            // not in the list makes Open report PortLost.
            return _comPortEnumerator.GetAvailableComPorts("")
                       .FirstOrDefault(s => s.ToUpper() == Id.ToUpper()) != null;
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

        private void FireSendFailed(string e)
        {
            if (!_sendFailedMode)
            {
                _sendFailedMode = true;
                SendFailed?.Invoke(this, e);
            }
        }

        private void FirePortInUse(string e)
        {
            PortInUse?.Invoke(this, e);
        }

        private void FireSerialPortNameChanged(string e)
        {
            SerialPortNameChanged?.Invoke(this, e);
        }

        private string ByteArrayToString(byte[] ba)
        {
            var hex = new StringBuilder(ba.Length * 2);
            // Produces two uppercase hex digits and a space per byte, so {0x01, 0xAB} gives "01 AB
            // ".
            foreach (var b in ba) hex.AppendFormat("{0:X2} ", b);
            return hex.ToString();
        }

        private string PreferredComPort()
        {
            // A detect message switches to active probing and skips the description search
            // entirely.
            if (_detectSerialPortMessage != null)
            {
                return SearchForPort();
            }

            //Prefers STM first, USB Serial second, USB Serial Device third
            var names = _comPortEnumerator.GetDetailedComPorts(Id);

            // Three separate passes make the pattern, not the port order, decide. Ports described
            // as "USB Serial Device" and "USB Serial Port" yield the second one. Descriptions are
            // lowercased, so case is ignored.
            foreach (var name in names)
            {
                if (name.Value.ToLower().Contains("stmicroelectronics virtual com port")) return name.Key;
            }

            foreach (var name in names)
            {
                if (name.Value.ToLower().Contains("usb serial port")) return name.Key;
            }

            foreach (var name in names)
            {
                if (name.Value.ToLower().Contains("usb serial device")) return name.Key;
            }

            return "";
        }

        /// <summary>
        ///     Method to search over all available com ports to find our application
        /// </summary>
        /// <returns>com port where our application is connected</returns>
        private string SearchForPort()
        {
            // Returns an empty name when a search is already running, when the open token is
            // cancelled, or when no port is listed. The flag is cleared in finally.
            if (!_searchLock)
            {
                _searchLock = true;

                try
                {
                    if (_openCancellationToken.IsCancellationRequested)
                    {
                        return "";
                    }

                    // Duplicate names are dropped so no port is probed twice.
                    var availablePorts = _comPortEnumerator.GetAvailableComPorts(Id).Distinct().ToList();

                    if (availablePorts.Count == 0)
                    {
                        return "";
                    }

                    _logger.Trace("SearchForPort, available ports to probe: " + string.Join(", ", availablePorts));

                    var result = "";

                    var portList = new List<SerialPort>();
                    OpenPorts(availablePorts, portList);

                    result = ProbeComPorts(portList, result);

                    // Each port opened during probing stays open until this call, so earlier
                    // non-matching ports remain open while later ones are probed.
                    ClosePorts(portList);

                    if (!string.IsNullOrWhiteSpace(result)) _logger.Debug("Device found on port: " + result);

                    return result;
                }
                finally
                {
                    _searchLock = false;
                }
            }

            return "";
        }

        private void ClosePorts(List<SerialPort> portList)
        {
            foreach (var sp in portList)
            {
                // On cancellation, the remaining ports are still closed.
                if (_openCancellationToken.IsCancellationRequested)
                {
                    _logger.Trace("Closing probe port after cancellation: " + sp.PortName);
                }
                try
                {
                    if (sp.IsOpen) sp.Close();
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }

        private void OpenPorts(List<string> availablePorts, List<SerialPort> portList)
        {
            //Open all available ports and wait for it to respond
            foreach (var port in availablePorts)
            {
                // Only builds port objects with the main port's line settings and 2 s timeouts.
                // Nothing is opened until ProbeComPorts.
                var sp = new SerialPort(port)
                {
                    BaudRate = _serialPort.BaudRate,
                    Parity = _serialPort.Parity,
                    DataBits = _serialPort.DataBits,
                    StopBits = _serialPort.StopBits,
                    WriteTimeout = 2000,
                    ReadTimeout = 2000
                };

                // A newly built SerialPort is not open, so every listed name is added.
                if (!sp.IsOpen) portList.Add(sp);
            }
        }

        private string ProbeComPorts(List<SerialPort> portList, string result)
        {
            foreach (var sp in portList)
            {
                try
                {
                    // Cancellation ends probing, and ports opened so far are still closed
                    // afterwards by ClosePorts.
                    if (_openCancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    sp.Open();
                    sp.DiscardInBuffer();
                    sp.DiscardOutBuffer();

                    _logger.Debug("Probe write (" + sp.PortName + ") : " +
                                  ByteArrayToString(_detectSerialPortMessage));
                    sp.Write(_detectSerialPortMessage, 0, _detectSerialPortMessage.Length);

                    // A 100 ms pause before reading the reply. Cancelling the token throws out of
                    // it, and the general catch below skips the port.
                    Task.Delay(100, _openCancellationToken).Wait(_openCancellationToken);

                    var buf = new byte[200];
                    // Blocks for up to the 2000 ms read timeout. On a timeout, the event is logged
                    // and the next port is tried.
                    var numberOfBytesRead = sp.Read(buf, 0, buf.Length);
                    if (numberOfBytesRead > 0)
                    {
                        var newBuf = new byte[numberOfBytesRead];
                        Buffer.BlockCopy(buf, 0, newBuf, 0, numberOfBytesRead);
                        _logger.Debug("Probe read (" + sp.PortName + ") : " + ByteArrayToString(newBuf));
                    }

                    const int expectedIllegalCodeResponse = 127;

                    if (numberOfBytesRead > 1)
                    {
                        // A reply counts when its first byte echoes the message's first byte and
                        // its second byte is either the message's second byte plus one or 127. For
                        // example, a message starting 0x05 0x10 accepts replies starting 0x05 0x11
                        // or 0x05 0x7F. The sum is an int, so a second message byte of 0xFF can
                        // only match through 127.
                        if (buf[0] == _detectSerialPortMessage[0] && (buf[1] == _detectSerialPortMessage[1] + 1 ||
                                                                      buf[1] == expectedIllegalCodeResponse))
                        {
                            result = sp.PortName;

                            //There might be extra unrequested data being sent when discarding the port
                            sp.DiscardInBuffer();
                            sp.DiscardOutBuffer();
                            // After a match, both buffers are cleared and a 300 ms pause follows
                            // before the port is closed.
                            Task.Delay(300, _openCancellationToken).Wait(_openCancellationToken);

                            break;
                        }
                    }
                }
                catch (TimeoutException)
                {
                    _logger.Info("Got timeout when probing " + sp.PortName);
                }
                catch (Exception)
                {
                    //Ignored. Simply try another com port
                }
            }

            return result;
        }

        private void Read(CancellationToken token)
        {
            var buf = new byte[2000];
            try
            {
                // While the port is closed, the thread polls every 100 ms instead of blocking.
                if (!_serialPort.IsOpen)
                {
                    Thread.Sleep(100);
                    return;
                }

                // With the infinite read timeout, this blocks until data arrives or the port is
                // closed or disposed.
                var numberOfBytesRead = _serialPort.BaseStream.Read(buf, 0, buf.Length);

                //Copying to dequeue here before start using it might cause us to use some cpu.
                //But we need to trow away the buffer when next read is executed
                if (token.IsCancellationRequested) return;

                if (numberOfBytesRead > 0)
                {
                    var newBuf = new byte[numberOfBytesRead];
                    Buffer.BlockCopy(buf, 0, newBuf, 0, numberOfBytesRead);

                    if (!JalveLorFeature.RedactSensitiveDataFromLogs)
                    {
                        _logger.Trace("Received: {0}", ByteArrayToString(newBuf));
                    }

                    try
                    {
                        FireBytesReceived(newBuf);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (IOException e)
            {
                //This exception happens when the usb port is removed from pc
                _logger.Debug(e);
                // Close runs on the read thread and raises Disconnected there. With
                // reuseReadThread false, it also starts a new read thread, and this one exits once
                // it sees its cancelled token.
                Close();
            }
            catch (ObjectDisposedException e)
            {
                _logger.Debug(e);
                Close();
            }
            catch (Exception e)
            {
                // Other exceptions are only logged, and the loop reads again.
                _logger.Error(e);
            }
        }
    }
}
