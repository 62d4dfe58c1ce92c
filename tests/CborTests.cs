using System.Text.Json.Nodes;
using JalveLor.AlleZo;
using JalveLor.Interfaces;
using JalveLor.NativeAttributes;
using JalveLor.NativeAttributes.Commands;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.NativeAttributes.Models;
using JalveLor.Protocols.Creators;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;
using Robotics.DemoMower.Models;
using Xunit;

namespace Robotics.Tests;

public class CborTests
{
    // A chunked native-attribute set: chunks of at most maxCmdLen bytes, the whole payload's CRC32 in
    // each, end of data only on the last; a corrupted chunk no longer matches that CRC32.
    [Fact]
    public void SetCommandsCarryChunksAndTheCrcOfTheWholePayload()
    {
        var data = Enumerable.Range(0, 500).Select(i => (byte)i).ToArray();

        var commands = NativeAttributesSetCommandFactory.CreateSetCommands(data, 230, 7, true, NativeAttributesSetMethod.SetApply)
            .Cast<NativeAttributesSetCommand>().ToList();

        Assert.Equal(new uint[] { 230, 230, 40 }, commands.Select(c => c.Length));
        Assert.Equal(new[] { false, false, true }, commands.Select(c => c.EndOfData));
        Assert.All(commands, c => Assert.Equal(Crc32.CalculateCrc32(data), c.Crc32));
        Assert.StartsWith("NativeAttributes.SetApply(transactionId:7", commands[0].GetCommandAsString());
        Assert.StartsWith("NativeAttributes.SetNext(transactionId:7", commands[1].GetNextCommandAsString());

        var received = commands.SelectMany(c => c.Data).ToArray();
        Assert.Equal(commands[0].Crc32, Crc32.CalculateCrc32(received));
        received[300] ^= 0x01;
        Assert.NotEqual(commands[0].Crc32, Crc32.CalculateCrc32(received));
    }

    // The main board's shipped definition with the NativeAttributes get commands and three
    // attributes read by commands the demo mower answers; its long version (the software package
    // version the mower reports) makes the packed attributes span more than one 128-byte chunk.
    private static readonly string Version = "40.12_Main-App-Native_" + new string('7', 120);

    private static string Definition()
    {
        var json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "RalretraDefinitions", "Main-App.json")))!.AsObject();
        const string chunk = """[ { "name": "endOfData", "type": "bool" }, { "name": "crc32", "type": "uint32" }, { "name": "length", "type": "uint16" }, { "name": "data", "type": "byteArray" } ]""";
        json["methods"]!.AsArray().Add(JsonNode.Parse($$"""
            { "family": "NativeAttributes", "command": "GetExt", "protocol": [ { "key": "msgType", "value": "90" }, { "key": "subCmd", "value": "1" } ], "outParams": {{chunk}},
              "inParams": [ { "name": "familyIdFilter", "type": "int16" }, { "name": "attributeIdFilter", "type": "int16" }, { "name": "listIndexFilter", "type": "int32" },
                            { "name": "tags", "type": "int32" }, { "name": "includeRaw", "type": "uint8" }, { "name": "transactionId", "type": "uint16" } ] }
            """));
        json["methods"]!.AsArray().Add(JsonNode.Parse($$"""
            { "family": "NativeAttributes", "command": "GetNext", "protocol": [ { "key": "msgType", "value": "90" }, { "key": "subCmd", "value": "2" } ], "outParams": {{chunk}},
              "inParams": [ { "name": "transactionId", "type": "uint16" } ] }
            """));
        json["attributes"] = JsonNode.Parse("""
            [ { "family": "System", "name": "SerialNumber", "get": "System.GetSerialNumber", "protocol": { "familyId": "2", "attributeId": "1" }, "type": { "kind": "deviceInfo" } },
              { "family": "System", "name": "SwPackageVersion", "get": "System.GetSwPackageVersionString", "protocol": { "familyId": "2", "attributeId": "2" }, "type": { "kind": "deviceInfo" } },
              { "family": "Battery", "name": "Level", "get": "Battery.GetBatteryLevel", "protocol": { "familyId": "4", "attributeId": "1" }, "type": { "kind": "realTimeData" } } ]
            """);
        return json.ToJsonString();
    }

    // The demo mower's serial line; with Corrupt set (once connected), the last data byte of each long frame (a
    // chunk of native attributes) is flipped and the frame's CRC-8 made to fit again, so only the
    // CRC32 of the whole transfer can find it.
    private sealed class CorruptingLine(ISerialIO line) : ISerialIO
    {
        public bool Corrupt { get; set; }
        public event EventHandler<byte[]>? BytesReceived { add => _received += value; remove => _received -= value; }
        private EventHandler<byte[]>? _received;
        public event EventHandler<byte[]>? BytesSent { add => line.BytesSent += value; remove => line.BytesSent -= value; }
        public event EventHandler<string>? Connected { add => line.Connected += value; remove => line.Connected -= value; }
        public event EventHandler<string>? ConnectionFailed { add => line.ConnectionFailed += value; remove => line.ConnectionFailed -= value; }
        public event EventHandler<string>? Disconnected { add => line.Disconnected += value; remove => line.Disconnected -= value; }
        public void Terminate() => line.Terminate();
        public void Close() => line.Close();
        public bool Open() => line.Open();
        public void Init(string portName = "") => line.Init(portName);
        public Task<bool> OpenAsync(CancellationToken cancel) => line.OpenAsync(cancel);
        public Task SendAsync(byte[] message, CancellationToken cancel) => line.SendAsync(message, cancel);
        public void Send(byte[] message) => line.Send(message);

        public void Start() => line.BytesReceived += (sender, frame) =>
        {
            if (Corrupt && frame.Length > 100)
            {
                frame = frame.ToArray();
                frame[^4] ^= 0x01;
                frame[^2] = Checksum.CalcCrc8(frame, 10, frame.Length - 3);
            }

            _received?.Invoke(sender, frame);
        };
    }

    // A get of native attributes from the demo mower's NativeAttributesManager: the first command
    // and GetNext until endOfData, the CBOR checked against the device's CRC32 and parsed back.
    [Theory]
    [InlineData("System", new[] { "System/SerialNumber=777702904", "System/SwPackageVersion=" })]
    [InlineData("*", new[] { "System/SerialNumber=777702904", "System/SwPackageVersion=", "Battery/Level=56" })]
    public async Task NativeAttributesAreReadFromTheDemoMower(string filter, string[] expected)
    {
        var result = await GetFromDemoMowerAsync(filter, corrupt: false);

        Assert.True(result.Success, result.Error);
        Assert.Equal(expected.Select(e => e.EndsWith("=") ? e + Version : e),
            result.Items.Select(a => $"{a.Family}/{a.Name}={a.Parameters.Values.Single().ValueAsObject}"));
    }

    [Fact]
    public async Task ACorruptedChunkFailsTheCrc32Check()
    {
        var result = await GetFromDemoMowerAsync("System", corrupt: true);

        Assert.False(result.Success);
        Assert.StartsWith("CRC32 mismatch", result.Error);
    }

    // A checksum filter that names no known attribute or list is refused before anything is sent,
    // as an unfiltered checksum would answer for every attribute.
    [Fact]
    public async Task ChecksumOfAnUnknownAttributeIsRefused()
    {
        var parser = new Parser();
        var handler = new NativeAttributesHandler(null!, parser);
        handler.OverrideRalretraModel(parser.LoadModelFromJson(Version, Definition()));

        var result = await handler.GetChecksumAsync("System/NoSuchAttribute");

        Assert.False(result.Success);
        Assert.StartsWith("Invalid NativeAttributes checksum filter", result.Error);
    }

    private static async Task<NativeAttributeGetResult> GetFromDemoMowerAsync(string filter, bool corrupt)
    {
        var parser = new Parser();
        var model = parser.LoadModelFromJson(Version, Definition());
        using var demoMower = await DemoMower.DemoMower.CreateAsync(new MowerModel
        {
            System = { SerialNumber = 777702904 }, Battery = { BatteryLevel = 56 }, Nodes = { new NodeModel(40, "Main", Version) }
        }, parser);
        var line = new CorruptingLine(demoMower.SerialIo);
        line.Start();
        using var alleZo = new AlleZo(null, null, null, null, null, parser);
        alleZo.LinkHost.DiscoverTimeout = 200;
        alleZo.Init(line, null);
        Assert.Equal(AlleZoConnectionStatus.Connected, await alleZo.OpenAsync(new SeltedorCreator()));
        line.Corrupt = corrupt;
        var handler = new NativeAttributesHandler(alleZo.LinkHost.Nodes.Single(), parser);
        handler.OverrideRalretraModel(model);

        return await handler.GetAsync(filter);
    }
}
