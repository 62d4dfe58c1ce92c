/*
 * Opens an outbound TCP connection, optionally wrapped in TLS, and relays it to a newly registered
 * mower client. ConnectAsync connects, registers the client, authenticates TLS if enabled, runs an
 * optional caller step on the ready stream, and then starts the relay without awaiting it. It
 * returns true once the relay has started. Any failure is logged and returns false. If a failure
 * happens after registration, the client stays registered until Dispose removes it.
 */
using System.Net.Security;
using System.Net.Sockets;

namespace Robotics.DemoMower.Sockets;

public class TcpClientCircuit : TcpCircuit
{
    private readonly bool _ssl;
    private readonly string _hostName;
    private readonly ushort _port;
    private TcpClient? _tcpClient;
    private DemoMowerClient? _client;

    public Task? CommunicationTask { get; private set; }

    public TcpClientCircuit(DemoMower demoMower, string hostName, ushort port, bool ssl = true)
        : base(demoMower)
    {
        _hostName = hostName;
        _port = port;
        _ssl = ssl;
    }

    public async Task<bool> ConnectAsync(Func<Stream, CancellationToken, Task>? postConnectAction, CancellationToken cancellationToken = default)
    {
        try
        {
            _tcpClient = new TcpClient();
            await _tcpClient.ConnectAsync(_hostName, _port, cancellationToken);

            _client = DemoMower.CreateNewClient($"TcpClient_{_hostName}:{_port}");

            Stream networkStream;
            if (_ssl)
            {
                // With leaveInnerStreamOpen set to false, closing the TLS stream also closes the
                // underlying network stream.
                var sslStream = new SslStream(_tcpClient.GetStream(), leaveInnerStreamOpen: false);
                // The server certificate is checked against _hostName, so the host name must match
                // the certificate's name.
                await sslStream.AuthenticateAsClientAsync(_hostName);
                networkStream = sslStream;
            }
            else
            {
                networkStream = _tcpClient.GetStream();
            }

            if (postConnectAction != null)
            {
                // Runs to completion before relaying starts, so anything it reads or writes on the
                // stream comes before relayed traffic.
                await postConnectAction(networkStream, cancellationToken);
            }

            // Not awaited. The relay keeps running after ConnectAsync returns, and callers can
            // await CommunicationTask to learn when it ends.
            CommunicationTask = HandleTcpClientAsync(networkStream, _client, cancellationToken);
            return true;
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error in TCP client circuit");
            return false;
        }
    }

    public override void Dispose()
    {
        _tcpClient?.Dispose();

        if (_client != null)
        {
            DemoMower.RemoveClient(_client);
        }
    }
}
