/*
 * Bridges a network stream and a mower client's serial IO. Bytes read from the network are relayed
 * to the serial IO. Bytes the serial IO reports as received are written back to the network. A
 * Disconnected event from the serial IO closes the network stream. When the loop ends for any
 * reason, the stream is closed, the client is removed from DemoMower and both handlers are
 * detached.
 */
using System.Net.Sockets;
using NLog;

namespace Robotics.DemoMower.Sockets;

public abstract class TcpCircuit(DemoMower demoMower) : IDisposable
{
    public abstract void Dispose();
    
    protected readonly Logger Logger = LogManager.GetCurrentClassLogger();
    protected readonly DemoMower DemoMower = demoMower;

    protected async Task HandleTcpClientAsync(Stream networkStream, DemoMowerClient client, CancellationToken cancellationToken = default)
    {
        Logger.Trace("Starting TCP communication for client: {clientId}", client.Id);

        var serialIo = client.GetSerialIo();

        // Set when the serial side asked to disconnect. The read that then fails on the closed
        // stream is not logged as an error.
        var chosenDisconnect = false;

        EventHandler<byte[]> onBytesReceivedEvent = (_, response) =>
        {
            networkStream.Write(response);
        };
        EventHandler<string> onDisconnectedEvent = (_, message) =>
        {
            chosenDisconnect = true;

            networkStream.Close();
        };
        
        try
        {
            serialIo.BytesReceived += onBytesReceivedEvent;
            serialIo.Disconnected += onDisconnectedEvent;

            while (!cancellationToken.IsCancellationRequested)
            {
                var buffer = new byte[4096];
                // A zero-byte read means the peer closed the connection. Cancellation or a closed
                // stream ends the loop through the catch block instead.
                var bytesRead = await networkStream.ReadAsync(buffer, cancellationToken);
                if (bytesRead == 0)
                {
                    Logger.Info("Client disconnected (read 0 bytes)");
                    break;
                }
                
                // Slices to an array of exactly bytesRead bytes, so only valid data is relayed.
                var relay = buffer[..bytesRead];
                await serialIo.SendAsync(relay, cancellationToken); // Relay data to the mower's brain
            }
        }
        catch (Exception e)
        {
            if (!chosenDisconnect)
                Logger.Error(e, "Client disconnected due to exception");
        }
        finally
        {
            networkStream.Close();
            DemoMower.RemoveClient(client);
            
            // The handlers are detached after the stream is closed. Otherwise later serial events
            // would try to write to or close a dead stream.
            serialIo.BytesReceived -= onBytesReceivedEvent;
            serialIo.Disconnected -= onDisconnectedEvent;
        }
    }
}
