/*
 * Presents a TCP connection through the serial IO interface. Init stores an "address:port" target,
 * and Open or OpenAsync then connects, takes the network stream and starts a background thread.
 * That thread keeps reading the stream and raises BytesReceived with each chunk. Send and
 * SendAsync write to the same stream, raising BytesSent on success and ConnectionFailed on any
 * exception instead of throwing. Close, and the read thread when the peer closes or a read fails,
 * go through Reset, which cancels the close token, disposes the stream and interrupts the thread.
 * Init must come before Open, since connecting uses the stored address and port.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Interfaces;

namespace JalveLor.SerialComWrapper
{
    public class SocketClient : ISerialIO
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private TcpClient _client;
        private NetworkStream _stream;
        private string _address;
        private int _port;
        /// <summary>
        /// Created only after a connect succeeds and nulled again by Reset, so a non-null value
        /// tells OpenAsync that an earlier connection must be torn down first. Cancelling it is
        /// what tells the read thread to stop.
        /// </summary>
        private CancellationTokenSource _closeCancellationTokenSource;
        private Thread _readThread;

        public event EventHandler<byte[]> BytesReceived;
        public event EventHandler<byte[]> BytesSent;
        public event EventHandler<string> Connected;
        public event EventHandler<string> ConnectionFailed;
        public event EventHandler<string> Disconnected;

        /// <summary>
        /// Raises Disconnected even when no connection was open, since Reset tolerates null fields.
        /// </summary>
        public void Close()
        {
            Reset();
            Disconnected?.Invoke(this, "Socket client disconnected");
        }

        public void Init(string portName = "")
        {
            // A null or empty name keeps whatever address and port an earlier Init stored.
            if (string.IsNullOrEmpty(portName)) return;
            
            // "host:5000" splits into exactly two parts. A value with no colon or with several
            // colons is logged and ignored, and a non-numeric port makes int.Parse throw
            // FormatException to the caller.
            var parts = portName.Split(':');
            if (parts.Length != 2)
            {
                _logger.Error(
                    "Address and port has incorrect format " + portName + ", should be in the format address:port");
                return;
            }
            
            _address = parts[0];
            _port = int.Parse(parts[1]);
        }

        public bool Open()
        {
            // Blocks the calling thread until the connect finishes, with no way to cancel it.
            return OpenAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

        public async Task<bool> OpenAsync(CancellationToken cancel)
        {
            if (_closeCancellationTokenSource != null)
            {
                Reset();
            }

            // Reset leaves the TcpClient alone, so the previous one is disposed here before a
            // fresh one is built.
            _client?.Dispose();
            _client = new TcpClient();
            
            try
            {
                await _client.ConnectAsync(_address, _port).ConfigureAwait(false);
                _stream = _client.GetStream();
                _closeCancellationTokenSource = new CancellationTokenSource();
                // Linking makes the read loop stop on either the caller's token or Reset, but the
                // loop checks the token only between reads.
                var tokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancel, _closeCancellationTokenSource.Token);
                
                StartReadThread(tokenSource.Token);
                
                Connected?.Invoke(this, "Socket Client connected");
            }
            catch (Exception e)
            {
                // Failures are reported through ConnectionFailed and a false result rather than an
                // exception.
                ConnectionFailed?.Invoke(this, e.Message);
                _logger.Error(e);
                Reset();
                return false;
            }
            
            return true;
        }

        public void Send(byte[] message)
        {
            _logger.Trace("\tBytes sent: {0}", ByteArrayToString(message));

            try
            {
                // Before Open or after Close, _stream is null. The resulting exception is caught
                // below and reported like any other write failure.
                _stream.Write(message, 0, message.Length);
                BytesSent?.Invoke(this, message);
            }
            catch (Exception e)
            {
                ConnectionFailed?.Invoke(this, e.Message);
                _logger.Error(e);
            }
        }

        public async Task SendAsync(byte[] message, CancellationToken cancel)
        {
            _logger.Trace("\tBytes sent (async): {0}", ByteArrayToString(message));

            try
            {
                // A cancelled token surfaces as an exception here and is reported through
                // ConnectionFailed, just like a write failure.
                await _stream.WriteAsync(message, 0, message.Length, cancel);
                BytesSent?.Invoke(this, message);
            }
            catch (Exception e)
            {
                ConnectionFailed?.Invoke(this, e.Message);
                _logger.Error(e);
            }
        }

        public void Terminate()
        {
            Close();
        }

        public override string ToString()
        {
            return $"{_address}:{_port}";
        }

        private void StartReadThread(CancellationToken cancellationToken)
        {
            // Calls Read in a loop until the linked token is cancelled. An Interrupt from Reset
            // ends the loop with a ThreadInterruptedException, which is logged as a warning.
            _readThread = new Thread(() =>
            {
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        Read(cancellationToken);
                        Thread.Yield();
                    }
                }
                catch (ThreadInterruptedException e)
                {
                    _logger.Warn(e);
                }
            });
            
            // A background thread, so a read blocked on the socket cannot keep the process alive.
            _readThread.IsBackground = true;
            _readThread.Name = "SocketClient read thread";
            _readThread.Start();
        }
        
        /// <summary>
        /// Formats each byte as two uppercase hex digits and a space, so {0x0A, 0xFF} gives "0A FF
        /// ".
        /// </summary>
        private string ByteArrayToString(byte[] ba)
        {
            var hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (var b in ba)
            {
                hex.AppendFormat("{0:X2} ", b);
            }

            return hex.ToString();
        }

        private void Read(CancellationToken cancellationToken)
        {
            // Uses a fresh buffer per call and copies out only the bytes actually read, so a
            // 5-byte read hands subscribers a 5-byte array.
            var buf = new byte[2048];

            try
            {
                // A return of 0 means the peer closed, which closes the client unless Close or a
                // new Open already stopped this read thread.
                var numberOfBytesRead = _stream.Read(buf, 0, buf.Length);

                if (numberOfBytesRead > 0)
                {
                    var newBuf = new byte[numberOfBytesRead];
                    Buffer.BlockCopy(buf, 0, newBuf, 0, numberOfBytesRead);

                    _logger.Trace("\tBytes received: " + ByteArrayToString(newBuf));
                    BytesReceived?.Invoke(this, newBuf);
                }
                else if (!cancellationToken.IsCancellationRequested)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                // A read failure closes the client, unless Close or a new Open already stopped this
                // read thread (the stream disposed by Reset). Close raises Disconnected from this
                // read thread.
                if (!cancellationToken.IsCancellationRequested)
                {
                    Close();
                }
            }
        }

        private void Reset()
        {
            // Cancelling before the stream is disposed matters. The blocked read then fails, sees
            // the cancelled token and does not call Close a second time.
            if (_closeCancellationTokenSource != null)
            {
                if (!_closeCancellationTokenSource.IsCancellationRequested)
                {
                    _closeCancellationTokenSource.Cancel();
                }
                _closeCancellationTokenSource.Dispose();
                _closeCancellationTokenSource = null;
            }

            // Disposing the stream is what unblocks a read thread that is waiting in Read.
            _stream?.Dispose();
            _stream = null;

            try
            {
                _readThread?.Interrupt();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }
}
