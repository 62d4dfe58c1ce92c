/*
 * Runs a blocking TCP accept loop on every interface and starts a receive task for each accepted
 * socket. Received chunks go out through BytesReceived with their socket, which a handler passes
 * back to Send to reply. Open sockets are kept in a list under a lock so that Close can close them
 * all. Closing a socket ends its receive loop, which takes it off the list and raises
 * ClientDisconnected. Close also stops the listener, which makes the waiting AcceptSocket throw
 * and StartListening return.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Interfaces;

namespace JalveLor.SerialComWrapper
{
    /// <summary>
    /// TCP listener that raises BytesReceived for each chunk a client sends, with the client's
    /// socket as WorkSocket so a reply can be sent back to it. StartListening blocks until Close.
    /// </summary>
    public class SocketServer : ISocketServer
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Largest chunk per event, so one 2500-byte message arrives as at least three
        /// BytesReceived events, and TCP may split it further.
        /// </summary>
        private const int BufferSize = 1024;
        private readonly List<Socket> _clients = new List<Socket>();
        private TcpListener _listener;

        public event EventHandler<IStateObject> BytesReceived;
        public event EventHandler<string> ClientConnected;
        public event EventHandler<string> ClientDisconnected;

        public int Port { get; set; }

        public bool Listening { get; private set; }

        public void StartListening(int port)
        {
            Port = port;
            try
            {
                _listener = new TcpListener(IPAddress.Any, port);
                _listener.Start();
                Listening = true;
                _logger.Info($"Socket server listening on port {port}");

                // The flag is checked only after an accept returns; Close sets it false and stops
                // the listener to break the wait.
                while (Listening)
                {
                    var client = _listener.AcceptSocket();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }

                    // Raised on the accept thread before this client's receive task starts, and
                    // before the next accept.
                    ClientConnected?.Invoke(this, $"Client connected: {client.RemoteEndPoint}");
                    Task.Run(() => Receive(client));
                }
            }
            catch (SocketException e) when (!Listening || e.SocketErrorCode == SocketError.Interrupted)
            {
                // Stopping the listener mid-accept ends in a SocketException or
                // ObjectDisposedException, logged as a normal stop. Once Close has cleared
                // Listening, the filter matches any socket error.
                _logger.Info("Socket server stopped listening");
            }
            catch (ObjectDisposedException)
            {
                _logger.Info("Socket server stopped listening");
            }
            catch (Exception e)
            {
                // Any other failure, including a socket error while still listening, ends the loop
                // and is logged as an error.
                _logger.Error(e);
            }
            finally
            {
                // Reset on every exit, so Listening is false after an error as well as after
                // Close.
                Listening = false;
            }
        }

        /// <summary>
        /// workSocket must be the Socket handed out as WorkSocket. Any other type throws
        /// InvalidCastException.
        /// </summary>
        public void Send(object workSocket, byte[] data)
        {
            ((Socket)workSocket).Send(data);
        }

        public void Close()
        {
            Listening = false;
            _listener?.Stop();
            // Taken under the lock so that receive tasks removing themselves cannot change the
            // list while it is walked.
            lock (_clients)
            {
                foreach (var client in _clients)
                {
                    client.Close();
                }

                _clients.Clear();
            }
        }

        private void Receive(Socket client)
        {
            // Read while the socket is open, for the disconnect message sent after it is closed.
            var name = client.RemoteEndPoint?.ToString();
            var buffer = new byte[BufferSize];
            try
            {
                int read;
                // Receive returns 0 when the client shuts its side down, which ends the loop
                // without an exception.
                while ((read = client.Receive(buffer)) > 0)
                {
                    var bytes = new byte[read];
                    // Copied because the buffer is reused by the next Receive, so each event gets
                    // its own array of exactly the bytes read.
                    Array.Copy(buffer, bytes, read);
                    BytesReceived?.Invoke(this, new StateObject { Bytes = bytes, WorkSocket = client });
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                _logger.Debug(e.Message);
            }

            // Reached both on a clean end and after a caught socket error, so the client is always
            // taken off the list.
            lock (_clients)
            {
                _clients.Remove(client);
            }

            client.Close();
            ClientDisconnected?.Invoke(this, $"Client disconnected: {name}");
        }

        private class StateObject : IStateObject
        {
            public byte[] Bytes { get; set; }
            public object WorkSocket { get; set; }
        }
    }
}
