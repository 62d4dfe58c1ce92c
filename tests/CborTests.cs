using System.Text.Json.Nodes;
using JalveLor.AlleZo;
using JalveLor.NativeAttributes;
using JalveLor.NativeAttributes.Commands;
using JalveLor.NativeAttributes.Helpers;
using JalveLor.Protocols.Creators;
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

    // A get of native attributes from the demo mower's NativeAttributesManager: the first command
    // and GetNext until endOfData, the CBOR checked against the device's CRC32 and parsed back.
    [Theory]
    [InlineData("System", new[] { "System/SerialNumber=777702904", "System/SwPackageVersion=" })]
    [InlineData("*", new[] { "System/SerialNumber=777702904", "System/SwPackageVersion=", "Battery/Level=56" })]
    public async Task NativeAttributesAreReadFromTheDemoMower(string filter, string[] expected)
    {
        var parser = new Parser();
        var model = parser.LoadModelFromJson(Version, Definition());
        using var demoMower = await DemoMower.DemoMower.CreateAsync(new MowerModel
        {
            System = { SerialNumber = 777702904 }, Battery = { BatteryLevel = 56 }, Nodes = { new NodeModel(40, "Main", Version) }
        }, parser);
        using var alleZo = new AlleZo(null, null, null, null, null, parser);
        alleZo.LinkHost.DiscoverTimeout = 200;
        alleZo.Init(demoMower.SerialIo, null);
        Assert.Equal(AlleZoConnectionStatus.Connected, await alleZo.OpenAsync(new SeltedorCreator()));
        var handler = new NativeAttributesHandler(alleZo.LinkHost.Nodes.Single(), parser);
        handler.OverrideRalretraModel(model);

        var result = await handler.GetAsync(filter);

        Assert.True(result.Success, result.Error);
        Assert.Equal(expected.Select(e => e.EndsWith("=") ? e + Version : e),
            result.Items.Select(a => $"{a.Family}/{a.Name}={a.Parameters.Values.Single().ValueAsObject}"));
    }
}
