using System.Net;
using System.Net.Sockets;
using System.Text;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.RalretraServer;
using JalveLor.Robotics;
using JalveLor.SerialComWrapper;
using Robotics.DemoMower.Models;
using Robotics.DemoMower.Sockets;
using Xunit;

namespace Robotics.Tests;

// The demo mower served over TCP on loopback, a RalretraServer in front of an AlleZo connected to it.
public class RalretraServerTests
{
    private const string Version = "LinkManager_v5_rc1.json";

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    // Each request part is written on its own, a moment after the one before.
    private static async Task<string> AskAsync(RalretraServerMode mode, params string[] requestParts)
    {
        using var cancel = new CancellationTokenSource();
        using var mower = new DemoMower.DemoMower(new MowerModel { Nodes = { new NodeModel(40, "Main", Version) } });
        var mowerPort = FreePort();
        using var circuit = new TcpListenerCircuit(mower, mowerPort);
        _ = circuit.RunAsync(cancel.Token);
        var serverPort = FreePort();
        using var alleZo = new AlleZo(null, null, null, null, null, new Parser());
        using var server = new RalretraServer(serverPort, alleZo, () => null, new RoboticsLoginHandler(), mode, discoverTimeoutMs: 2000);
        await server.InitTcpSocketAsync($"127.0.0.1:{mowerPort}");

        using var client = new TcpClient();
        await client.ConnectAsync(IPAddress.Loopback, serverPort);
        var stream = client.GetStream();
        for (var i = 0; i < requestParts.Length; i++)
        {
            if (i > 0) await Task.Delay(200);
            await stream.WriteAsync(Encoding.UTF8.GetBytes(requestParts[i]));
        }
        var buffer = new byte[8192];
        var read = await stream.ReadAsync(buffer).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
        cancel.Cancel();
        return Encoding.UTF8.GetString(buffer, 0, read);
    }

    [Fact]
    public async Task TextCommandIsAnsweredWithTheMowersReplyAsJson()
    {
        var answer = await AskAsync(RalretraServerMode.Normal, "LinkManager.GetVersionString()");

        Assert.Contains("\"ResponseResult\": \"Ok\"", answer);
        Assert.Contains($"\"versionString\": \"{Version}\"", answer);
    }

    [Fact]
    public async Task HttpGetIsAnsweredWithTheMowersReplyAndAnUnknownNodeWithAnError()
    {
        var answer = await AskAsync(RalretraServerMode.Http, "GET /LinkManager.GetVersionString() HTTP/1.1\r\nHost: localhost\r\n\r\n");
        var unknown = await AskAsync(RalretraServerMode.Http, "GET /Nowhere:LinkManager.GetVersionString() HTTP/1.1\r\n\r\n");

        Assert.StartsWith("HTTP/1.1 200 OK\r\nContent-Type: application/json", answer);
        Assert.Contains(Version, answer);
        Assert.Contains("Could not find node with name: Nowhere", unknown);
    }

    // An attribute body that arrives in two segments is read whole before it is parsed: its
    // attribute is looked up (the link manager's model has none) instead of a JSON error.
    [Fact]
    public async Task AttributeSetBodyInTwoSegmentsIsReadWhole()
    {
        var answer = await AskAsync(RalretraServerMode.Normal, "SET { \"Timer\": ", "{ \"Enabled\": { \"value\": true } } }");

        Assert.Contains("Could not find attribute Timer/Enabled", answer);
    }

    // The socket line under the server's device connection: a peer that closes is reported once,
    // and so is a Close of its own while its read thread waits.
    [Fact]
    public async Task SocketClientReportsOneDisconnectForAPeerCloseAndOneForItsOwnClose()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new SocketClient();
        var disconnects = 0;
        client.Disconnected += (_, _) => Interlocked.Increment(ref disconnects);
        client.Init($"127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");

        Assert.True(await client.OpenAsync(CancellationToken.None));
        (await listener.AcceptTcpClientAsync()).Dispose();
        for (var i = 0; i < 100 && disconnects == 0; i++) await Task.Delay(20);
        Assert.Equal(1, disconnects);

        Assert.True(await client.OpenAsync(CancellationToken.None));
        using var peer = await listener.AcceptTcpClientAsync();
        client.Close();
        await Task.Delay(300);
        listener.Stop();
        Assert.Equal(2, disconnects);
    }
}
