using JalveLor.Exceptions;
using JalveLor.Interfaces;
using JalveLor.Protocols.ProBatteryProtocol;
using JalveLor.Protocols.ProductionJigProtocol;
using JalveLor.RalretraParser;
using JalveLor.Wheeled.Protocols.Rider;
using Xunit;

namespace Robotics.Tests;

// Request frames of the wheeled G4 CAN protocol and the handheld battery protocol, and replies read back through them.
public class ProtocolFrameTests
{
    private const string Definition = """
        {
          "methods": [
            {
              "family": "Motor", "command": "SetSpeed",
              "inParams": [ { "name": "rxNodeId", "type": "int8" }, { "name": "speed", "type": "uint16" } ],
              "outParams": [ { "name": "actual", "type": "uint16" } ],
              "protocol": [ { "key": "class", "value": "5" }, { "key": "flags", "value": "2" },
                            { "key": "messageId", "value": "291" }, { "key": "txNodeId", "value": "1" } ]
            },
            {
              "family": "Battery", "command": "GetCharge",
              "inParams": [ { "name": "cell", "type": "uint8" } ],
              "outParams": [ { "name": "charge", "type": "uint16" }, { "name": "temperature", "type": "int8" } ],
              "protocol": [ { "key": "subCmd", "value": "0x21" } ]
            },
            {
              "family": "Battery", "command": "GetName",
              "inParams": [],
              "outParams": [ { "name": "name", "type": "ascii", "length": "0" }, { "name": "charge", "type": "uint16" } ],
              "protocol": [ { "key": "subCmd", "value": "0x22" } ]
            },
            {
              "family": "Jig", "command": "Stamp",
              "inParams": [ { "name": "time", "type": "unixTime" }, { "name": "data", "type": "byteArray" } ],
              "outParams": [],
              "protocol": []
            },
            {
              "family": "Jig", "command": "Read",
              "inParams": [],
              "outParams": [ { "name": "first", "type": "uint16" }, { "name": "second", "type": "uint16" } ],
              "protocol": []
            },
            {
              "family": "Motor", "command": "SetTorque",
              "inParams": [ { "name": "torque", "type": "uint16" } ],
              "outParams": [],
              "protocol": [ { "key": "fnCode", "value": "4" }, { "key": "nodeId", "value": "5" } ]
            }
          ]
        }
        """;

    private static RalretraElement Element(string text)
    {
        var parser = new Parser();
        return parser.StringToRalretraElement(text, parser.LoadModelFromJson("frames", Definition), 0);
    }

    [Fact]
    public void WheeledCanRequestCarriesItsIdFieldsAndAReplyFillsTheOutputs()
    {
        var can = new CANProtocolG4(null, null);
        var request = Element("Motor.SetSpeed(rxNodeId: 3, speed: 0x0102)");

        var frame = can.RalretraElementToByteArray(request, out _);

        // class 5 << 26 | flags 2 << 24 | id 0x123 << 10 | rx 3 << 5 | tx 1, then the speed big-endian.
        Assert.Equal(BitConverter.GetBytes(0x16000000u | 0x123u << 10 | 3u << 5 | 1u).Concat(new byte[] { 1, 2 }), frame);
        RalretraElement? ok = null;
        string? error = null;
        can.HandleResponse += (_, e) => ok = e.Element;
        can.HandleResponseNotOk += (_, e) => error = e.Error;
        // The answer comes from node 3 (tx field) with flag 1; flag 0 reports an execution error.
        can.Add(BitConverter.GetBytes(0x15000000u | 0x123u << 10 | 3u).Concat(new byte[] { 0x01, 0xF4 }).ToArray(), request);
        can.Add(BitConverter.GetBytes(0x14000000u | 0x123u << 10 | 3u), request);

        Assert.Equal(500, ok!.OutParameters["actual"].ValueAsUInt16);
        Assert.Equal("Request execution error, flag = 0", error);
    }

    [Fact]
    public async Task HandheldBatteryRequestIsFramedAndAResponseFrameAndALoneNackAreRead()
    {
        var battery = new ProBattery();
        var request = Element("Battery.GetCharge(cell: 2)");

        var frame = battery.RalretraElementToByteArray(request, out _);

        // STX, 0xEA, data size, sub command, argument, byte-sum checksum, ETX.
        Assert.Equal(new byte[] { 0x02, 0xEA, 0x02, 0x21, 0x02, 0x0F, 0x03 }, frame);
        var results = new List<string>();
        battery.HandleResponse += (_, e) => results.Add($"{e.Element.OutParameters["charge"].ValueAsUInt16}/{e.Element.OutParameters["temperature"].ValueAsInt8}");
        battery.HandleResponseNotOk += (_, e) => results.Add(e.Error);
        // A response start byte, then STX, 0xEA, size, sub command, charge 0x0BB8 (LE), temperature -5, checksum, ETX.
        var payload = new byte[] { 0xEA, 0x04, 0x21, 0xB8, 0x0B, 0xFB };
        battery.Add([(byte)StartType.Response, 0x02, .. payload, (byte)payload.Sum(b => b), 0x03], request);
        // Each start byte arms a 10 ms check for a lone byte: the NACK comes after the frame's has passed.
        await Task.Delay(200);
        battery.Add([(byte)StartType.NACK], request);
        for (var i = 0; i < 100 && results.Count < 2; i++) await Task.Delay(20);

        Assert.Equal(new[] { "3000/-5", "NACK: Protocol timeout - no ETX - checksum error - not a battery command." }, results);
    }

    [Fact]
    public void HandheldBatteryTextEndingInAZeroIsFollowedByTheNextField()
    {
        var element = Element("Battery.GetName()");

        new ProBattery().ByteArrayToRalretraElement(element, new byte[] { (byte)'A', (byte)'B', 0x00, 0xB8, 0x0B });

        Assert.Equal("AB", element.OutParameters["name"].ValueAsString);
        Assert.Equal(3000, element.OutParameters["charge"].ValueAsUInt16);
    }

    [Fact]
    public void CanOpenPdoWithTheNodeIdInTheProtocolCarriesItsOnlyInput()
    {
        var frame = new CANProtocolCanOpen(null, null).RalretraElementToByteArray(Element("Motor.SetTorque(torque: 0x0102)"), out _);

        // fnCode 4 << 7 | node 5 with bit 31 set, then the torque little-endian padded to 8 bytes.
        Assert.Equal(BitConverter.GetBytes(0x80000205u).Concat(new byte[] { 2, 1, 0, 0, 0, 0, 0, 0 }), frame);
    }

    // A NACK and a response frame in one read: the frame's start byte ends the lone NACK and is read again as the next start.
    [Fact]
    public async Task HandheldBatteryNackFollowedAtOnceByAFrameGivesBoth()
    {
        var battery = new ProBattery();
        var request = Element("Battery.GetCharge(cell: 2)");
        var results = new List<string>();
        battery.HandleResponse += (_, e) => results.Add($"{e.Element.OutParameters["charge"].ValueAsUInt16}");
        battery.HandleResponseNotOk += (_, e) => results.Add("NACK");
        var payload = new byte[] { 0xEA, 0x04, 0x21, 0xB8, 0x0B, 0xFB };
        battery.RalretraElementToByteArray(request, out _);

        battery.Add([(byte)StartType.NACK, (byte)StartType.Response, 0x02, .. payload, (byte)payload.Sum(b => b), 0x03], request);
        for (var i = 0; i < 100 && results.Count < 2; i++) await Task.Delay(20);

        Assert.Equal(new[] { "NACK", "3000" }, results);
    }

    // The production jig's text line: a current unix time whole, and a byte array byte for byte.
    [Fact]
    public void ProductionJigLineCarriesA32BitTimeAndHighBytesUnchanged()
    {
        var element = Element("Jig.Stamp(time: 1700000000, data: C8FF41)");

        var line = new ProductionJigProtocol(null).RalretraElementToByteArray(element, out _);

        Assert.Equal("Jig.Stamp 1700000000 \""u8.ToArray().Concat(new byte[] { 0xC8, 0xFF, 0x41 }).Concat("\"\r\n"u8.ToArray()), line);
    }

    // Production jig replies: an event line between the data lines of a reply, and a stray OK before any request.
    [Fact]
    public void ProductionJigReplyKeepsItsLinesAroundAnEventAndAfterAFailedLine()
    {
        var jig = new ProductionJigProtocol(null);
        var events = new List<string>();
        RalretraElement? reply = null;
        jig.HandleEvent += (_, e) => events.Add(e.MessageType);
        jig.HandleResponse += (_, e) => reply = e.Element;

        Assert.Throws<JalveLorException>(() => jig.Add("OK\r\nEVENT Jig.Tick\r\n"u8.ToArray(), null));
        var request = Element("Jig.Read()");
        jig.RalretraElementToByteArray(request, out _);
        jig.Add("12\r\nEVENT Jig.Tock\r\n34\r\nOK\r\n"u8.ToArray(), request);

        Assert.Equal(new[] { "Jig.Tick", "Jig.Tock" }, events);
        Assert.Equal((12, 34), (reply!.OutParameters["first"].ValueAsUInt16, reply.OutParameters["second"].ValueAsUInt16));
    }
}
