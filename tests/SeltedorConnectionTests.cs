/*
 * Connects an AlleZo through SeltedorCreator to a scripted loopback device and to the demo mower.
 * It checks protocol detection, node discovery and how refused, corrupt or missing answers are
 * reported. LoopbackMower answers each frame synchronously: Send raises BytesReceived before it
 * returns. A LinkManagerEncoder over its own parser decodes link-manager requests and encodes
 * their responses. Frames that are not linked get the fixed probe answer or a NAK. Linked frames
 * flagged as data get the version answer in the form DataAnswer selects. ConnectAsync opens over
 * this device and hands it back, so a test can change DataAnswer afterwards.
 */
using JalveLor.AlleZo;
using JalveLor.Interfaces;
using JalveLor.Protocols.Creators;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;
using Robotics.DemoMower.Models;
using Xunit;

namespace Robotics.Tests;

public class SeltedorConnectionTests
{
    // A device answering as 002's LegacyMessageHandler (probe, IsPacketTypeSupported) and
    // LinkManager (Discover, Connect, SetProtocol, GetVersionString) do, but whose nodes keep the
    // Robotics protocol 1 (G3) payload, the one that has a NAK. Its nodes report the minimal link
    // model as their version, which the connecting parser already holds.
    private sealed class LoopbackMower : ISerialIO
    {
        /// <summary>
        /// Fixed frames compared and returned byte for byte; no encoder builds them.
        /// </summary>
        private static readonly byte[] PacketTypeSupportedRequest = { 0x02, 0x60, 0x02, 0x06, 0xFD, 0xFC, 0x03 };
        private static readonly byte[] PacketTypeSupportedResponse = { 0x02, 0x61, 0x02, 0x00, 0x01, 0x0E, 0x03 };
        /// <summary>
        /// Discover is answered once per entry here; every other link-manager command only by the
        /// first.
        /// </summary>
        private readonly (int Type, string Name)[] _nodes = { (40, "Main"), (51, "Wifi") };
        private readonly IParser _parser = new Parser();
        private readonly LinkManagerEncoder _encoder;

        public LoopbackMower()
        {
            // The parser must hold the minimal link model before the encoder can decode requests
            // or encode responses against it.
            _parser.SetActiveModel(_parser.LoadModelFromJson(SeltedorLinked.MinimalLinkModelVersion, MinimalLinkModel.MinimalModel));
            _encoder = new LinkManagerEncoder { Owner = new SeltedorLinked(_parser) };
        }

        // How the data answer (G3 payload after the header) is sent back: as is, NAK, bad CRC, none.
        public string DataAnswer { get; set; } = "ok";

        public event EventHandler<byte[]>? BytesReceived;
        public event EventHandler<byte[]>? BytesSent;
        public event EventHandler<string>? Connected;
        public event EventHandler<string>? ConnectionFailed;
        public event EventHandler<string>? Disconnected;
        public void Terminate() { }
        public void Close() { }
        public bool Open() => true;
        public void Init(string portName = "") { }
        public Task<bool> OpenAsync(CancellationToken cancel) => Task.FromResult(true);
        public Task SendAsync(byte[] message, CancellationToken cancel) { Send(message); return Task.CompletedTask; }

        public void Send(byte[] message)
        {
            // BytesSent is raised before any answer. All answers arrive inside this call, before
            // SendAsync's completed task is returned.
            BytesSent?.Invoke(this, message);
            foreach (var answer in Answer(message))
            {
                BytesReceived?.Invoke(this, answer);
            }
        }

        private IEnumerable<byte[]> Answer(byte[] frame)
        {
            if (frame[1] != LinkManagerEncoder.LinkedPacketType)
            {
                // The legacy handler answers the probe with a bare NAK.
                yield return frame.SequenceEqual(PacketTypeSupportedRequest) ? PacketTypeSupportedResponse : new byte[] { 0x02, 0x7F };
                yield break;
            }

            // The body drops the first and last frame bytes. The link id is the four bytes at body
            // offset 3, and body[7] is the byte after it, which DataFrame sets to 0x01.
            var body = frame[1..^1];
            var linkId = BitConverter.ToUInt32(body, 3);
            if (body[7] == 0x01)
            {
                // G3 data: only LinkManager.GetVersionString (96, sub command 0) is answered.
                var version = System.Text.Encoding.ASCII.GetBytes(SeltedorLinked.MinimalLinkModelVersion + "\0");
                // The version bytes include a trailing zero, and the length byte counts them plus
                // one. A version of n characters gives n + 2.
                var payload = DataAnswer == "nak" ? new byte[] { 0x7F, 0x01, 0x00 } : new byte[] { 0x61, (byte)(version.Length + 1), 0x00 }.Concat(version).ToArray();
                // "none" yields nothing, so the request gets no answer. "badcrc" sends the frame
                // with a spoiled check byte.
                if (DataAnswer != "none") yield return DataFrame(linkId, payload, DataAnswer == "badcrc");
                yield break;
            }

            // Only the decoded element is used; every other output of Decode is discarded.
            var request = _encoder.Decode(body, 0, body.Length, out _, out _, out _, out _, out _, out _, _parser, out _, new List<RalretraElement>());
            var responses = new List<RalretraElement>();
            foreach (var node in request.Command == "Discover" ? _nodes : _nodes.Take(1))
            {
                // Cloning keeps the request's parameters, so the out parameters set below already
                // exist. Only the element type is switched to Response.
                var response = request.CloneElement();
                response.EncodeAsType = RalretraElementType.Response;
                switch (request.Command)
                {
                    case "Discover":
                        // Discover echoes the request's tracebackId back in each node's answer.
                        response.OutParameters["tracebackId"].Value = request.InParameters["tracebackId"].ValueAsUInt32;
                        response.OutParameters["nodeType"].Value = (uint)node.Type;
                        response.OutParameters["nodeName"].Value = node.Name;
                        break;
                    case "Connect":
                        // Connect grants the link id that was asked for as the new link id.
                        response.OutParameters["newLinkId"].Value = request.InParameters["linkId"].ValueAsUInt32;
                        break;
                    case "SetProtocol":
                        response.OutParameters["result"].Value = (byte)1;
                        // Whatever protocol was asked for, the reply reports success with
                        // RoboticsProtocol1.
                        response.OutParameters["protocol"].Value = (byte)PayloadType.RoboticsProtocol1;
                        break;
                }

                // Commands not in the switch are sent back as a response clone with no outputs
                // changed. Encode returns how many of the 256 buffer bytes it wrote.
                var buffer = new byte[256];
                var length = _encoder.Encode(response, linkId, 0, buffer, 0, PayloadType.RoboticsProtocol1, out _);
                yield return buffer[..length];
            }
        }

        private static byte[] DataFrame(uint linkId, byte[] payload, bool badCrc)
        {
            var frame = new List<byte> { 0x02, 0xFD, 0, 0 };
            frame.AddRange(BitConverter.GetBytes(linkId));
            frame.Add(0x01);
            // Counts everything after the four leading bytes. That is 5 header bytes, a header
            // CRC, the payload, then the payload check and the end byte. A 3-byte NAK payload
            // gives 5 + 1 + 3 + 2 = 11, written low byte first.
            var length = (ushort)(frame.Count - 4 + 1 + payload.Length + 2);
            frame[2] = (byte)length;
            frame[3] = (byte)(length >> 8);
            // The header check is computed over the header from index 1, after the length has been
            // filled in.
            frame.Add(Checksum.CalcCrc8(frame.ToArray(), 1, frame.Count - 1));
            frame.AddRange(payload);
            // XOR with 0xFF changes every bit, so the bad check byte can never equal the computed
            // one.
            frame.Add((byte)(Checksum.CalcCrc8(payload, 0, payload.Length - 1) ^ (badCrc ? 0xFF : 0)));
            frame.Add(0x03);
            return frame.ToArray();
        }
    }

    private static async Task<(AlleZo AlleZo, LoopbackMower Mower)> ConnectAsync()
    {
        var mower = new LoopbackMower();
        var alleZo = new AlleZo(null, null, null);
        // The loopback answers at once, so a short Discover wait is enough for both nodes.
        alleZo.LinkHost.DiscoverTimeout = 200;
        alleZo.Init(mower, null);
        Assert.Equal(AlleZoConnectionStatus.Connected, await alleZo.OpenAsync(new SeltedorCreator()));
        return (alleZo, mower);
    }

    // The demo mower in-process: its nodes speak Robotics protocol 2 once asked, and report its
    // default definition, which mower and app share through one parser here.
    [Fact]
    public async Task OpenAsyncOnTheDemoMowerDetectsTheLinkedProtocolDiscoversTheNodesAndGetsAResponse()
    {
        const string version = "LinkManager_v5_rc1.json";
        var parser = new Parser();
        // One parser is shared by mower and AlleZo, so the definition the nodes report is already
        // loaded on the connecting side.
        using var mower = new DemoMower.DemoMower(new MowerModel { Nodes = { new NodeModel(40, "Main", version), new NodeModel(51, "Wifi", version) } }, parser);
        using var alleZo = new AlleZo(null, null, null, null, null, parser);
        alleZo.LinkHost.DiscoverTimeout = 200;
        alleZo.Init(mower.SerialIo, null);

        Assert.Equal(AlleZoConnectionStatus.Connected, await alleZo.OpenAsync(new SeltedorCreator()));
        Assert.Equal(SeltedorLinked.ProtocolName, alleZo.Protocol.Name());
        Assert.Equal(new[] { "Main", "Wifi" }, alleZo.LinkHost.Nodes.Select(n => n.Name));
        // Both nodes report that version and payload type 1 after connecting.
        Assert.All(alleZo.LinkHost.Nodes, n => Assert.Equal((version, 1), (n.ModelVersion, n.PayloadType)));

        var response = await alleZo.SendAsync("LinkManager.GetVersionString()", CancellationToken.None);
        Assert.Equal(ResponseResult.Ok, response.ResponseResult);
        Assert.Equal(version, response.OutParameters["versionString"].ValueAsString);
    }

    // A NAK refuses the request; a frame with a bad CRC is dropped, so the request times out as
    // one that gets no answer at all.
    [Theory]
    [InlineData("nak", ResponseResult.Error)]
    [InlineData("badcrc", ResponseResult.Timeout)]
    [InlineData("none", ResponseResult.Timeout)]
    public async Task ARefusedCorruptOrMissingAnswerIsReported(string answer, ResponseResult expected)
    {
        var (alleZo, mower) = await ConnectAsync();
        using var device = alleZo;
        // Set after opening, so the handshake used normal answers and only the next data request
        // is affected.
        mower.DataAnswer = answer;

        // For "badcrc" and "none", this call returns only once the request's timeout has passed.
        var response = await alleZo.SendAsync("LinkManager.GetVersionString()", CancellationToken.None);

        Assert.Equal(expected, response.ResponseResult);
    }

    // Once open, the parser holds the Main node's model, which lacks the link manager's Discover and
    // Connect; their answers on the root link are still read.
    [Fact]
    public async Task DiscoverAndConnectWorkAfterTheConnectionIsOpen()
    {
        using var mower = await DemoMower.DemoMower.CreateAsync(new MowerModel { Nodes = { new(40, "Main", "40.12_Main-App-P005_73.2"), new(51, "Wifi-BLE", "51.1_Wifi-BLE-App_73.2") } });
        using var alleZo = new AlleZo(null, null, null);
        alleZo.Init(mower.SerialIo, null);
        Assert.Equal(AlleZoConnectionStatus.Connected, await alleZo.OpenAsync(new SeltedorCreator()));

        Assert.Equal(new[] { "Main", "Wifi-BLE" }, alleZo.LinkHost.Discover(500).Select(d => d.Name));
        // Connects again by name and type 51, with a 2000 timeout.
        var node = await alleZo.LinkHost.ConnectAsync("Wifi-BLE", 51, 2000, CancellationToken.None);
        Assert.Equal("51.1_Wifi-BLE-App_73.2", node.ModelVersion);
    }
}
