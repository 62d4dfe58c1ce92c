/*
 * Adapts a SocketServer to the serial IO interface. Init takes the port from an "address:port"
 * string, subscribes to the server's events and starts listening on a pool thread without waiting
 * for it. Each received chunk records the socket it came from, and Send and SendAsync reply to
 * that socket. Connect and disconnect events update the flag that Open and OpenAsync report;
 * passing alwaysOpen to the constructor forces that result to true.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Interfaces;
using JalveLor.AlleZo;

namespace JalveLor.SerialComWrapper
{
    public class SocketServerSerialIo : ISerialIO
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly bool _alwaysOpen;
        /// <summary>
        /// Stays null until the first bytes arrive, so any send before then returns without raising
        /// BytesSent.
        /// </summary>
        private Socket _client;
        private bool _clientConnected;
        private readonly SocketServer _server = new SocketServer();

        public SocketServerSerialIo(bool alwaysOpen)
        {
            _alwaysOpen = alwaysOpen;
        }

        public event EventHandler<byte[]> BytesReceived;
        public event EventHandler<byte[]> BytesSent;
        public event EventHandler<string> Connected;
        public event EventHandler<string> ConnectionFailed;
        public event EventHandler<string> Disconnected;

        public void Terminate()
        {
            Close();
        }

        public void Close()
        {
            _server.Close();
        }

        /// <summary>
        /// Opens nothing. It only reports whether a client is connected, or true when alwaysOpen
        /// was set.
        /// </summary>
        public bool Open()
        {
            return _clientConnected || _alwaysOpen;
        }

        public void Send(byte[] message)
        {
            try
            {
                if (_client == null) return;

                _server.Send(_client, message);
                BytesSent?.Invoke(this, message);
            }
            catch (Exception e)
            {
                _logger?.Error(e);
                ConnectionFailed?.Invoke(this, e.Message);
            }
        }

        public async Task SendAsync(byte[] message, CancellationToken cancel)
        {
            try
            {
                if (_client == null) return;

                // The token only keeps the task from starting: a send that is already running
                // completes. A cancellation exception is reported through ConnectionFailed.
                await Task.Run(() =>
                {
                    _server.Send(_client, message);
                }, cancel);
                BytesSent?.Invoke(this, message);
            }
            catch (Exception e)
            {
                _logger?.Error(e);
                ConnectionFailed?.Invoke(this, e.Message);
            }
        }

        public void Init(string portName = "")
        {
            if (string.IsNullOrWhiteSpace(portName)) return;

            var parts = portName.Split(':');
            if (parts.Length != 2)
            {
                _logger.Error(
                    "Address and port has incorrect format " + portName + ", should be in the format address:port");
                return;
            }

            // Only the port is used and the address part is ignored. A non-numeric port throws
            // FormatException before any handler is attached.
            var port = int.Parse(parts[1]);

            _server.ClientConnected += Server_OnClientConnected;
            _server.ClientDisconnected += Server_OnClientDisconnected;
            _server.BytesReceived += Server_OnBytesReceived;

            Task.Run(() =>
            {
                _server.StartListening(port);
            });
        }

        public Task<bool> OpenAsync(CancellationToken cancel)
        {
            return Task.FromResult(_clientConnected || _alwaysOpen);
        }

        private void Server_OnBytesReceived(object sender, IStateObject e)
        {
            // Overwritten on every receive, so replies go to whichever client sent data most
            // recently.
            _client = (Socket)e.WorkSocket;
            FireBytesReceived(e.Bytes);
        }

        private void FireBytesReceived(byte[] buffer)
        {
            BytesReceived?.Invoke(this, buffer);
        }

        private void Server_OnClientConnected(object sender, string e)
        {
            _logger.Info(e);
            _clientConnected = true;
            Connected?.Invoke(this, e);
        }

        private void Server_OnClientDisconnected(object sender, string e)
        {
            _logger.Info(e);
            _clientConnected = false;
            Disconnected?.Invoke(this, e);
        }
    }
}
