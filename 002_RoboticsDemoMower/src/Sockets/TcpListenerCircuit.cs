/*
 * Accepts TCP connections on the given port on all local addresses. Each connection gets a new
 * mower client, named after the port and the remote endpoint, and is passed with its stream to
 * HandleTcpClientAsync.
 */
using System.Net;
using System.Net.Sockets;

namespace Robotics.DemoMower.Sockets
{
    public class TcpListenerCircuit : TcpCircuit        
    {
        private readonly int _port;
        private readonly TcpListener _listener;

        public TcpListenerCircuit(DemoMower demoMower, int port) 
            : base(demoMower)
        {
            _port = port;
            _listener = new TcpListener(IPAddress.Any, _port);
        }

        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                _listener.Start();

                while (!cancellationToken.IsCancellationRequested)
                {
                    var tcpClient = await _listener.AcceptTcpClientAsync(cancellationToken);

                    var mowerClient = DemoMower.CreateNewClient($"TcpClient_localhost:{_port}_{tcpClient.Client.RemoteEndPoint}");

                    var stream = tcpClient.GetStream();
                    // Called without await, so the loop goes back to accepting while earlier
                    // clients are still being served.
                    HandleTcpClientAsync(stream, mowerClient, cancellationToken);
                }
            }
            catch (Exception e)
            {
                // Cancelling the token makes the pending accept throw, and so does stopping the
                // listener through Dispose. Either way the loop ends here with an error log,
                // followed by the stopped message.
                Logger.Error(e, "TcpListenerCircuit localhost:{port}", _port);
            }
            finally
            {
                Logger.Info("TcpListenerCircuit localhost:{port} stopped", _port);
            }
        }

        public override void Dispose()
        {
            _listener.Stop();
        }
    }
}
