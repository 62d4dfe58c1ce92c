using JalveLor.Interfaces;
using JalveLor.Protocols.Seltedor;
using JalveLor.Protocols.SeltedorG2Protocol;
using JalveLor.RalretraParser;
using Xunit;

namespace Robotics.Tests;

public class SeltedorTests
{
    // Frames 002's LegacyMessageHandler matches and answers: the status probe, the
    // IsPacketTypeSupported(0xFD) question and its answer. The byte before ETX is the CRC-8 of the
    // bytes between STX and it.
    [Theory]
    [InlineData(new byte[] { 0x02, 0x12, 0x01, 0x80, 0x4D, 0x03 })]
    [InlineData(new byte[] { 0x02, 0x60, 0x02, 0x06, 0xFD, 0xFC, 0x03 })]
    [InlineData(new byte[] { 0x02, 0x61, 0x02, 0x00, 0x01, 0x0E, 0x03 })]
    public void LegacyFramesCarryTheirCrc8(byte[] frame)
    {
        Assert.Equal(frame[^2], Checksum.CalcCrc8(frame, 1, frame.Length - 3));
    }

    // A linked frame (0xFD) on link 7, data ctrl, payload "60 01 00"; its header CRC covers the
    // marker up to ctrl, as LinkManagerEncoder writes it.
    private static byte[] LinkedFrame(bool corruptHeader = false)
    {
        var frame = new List<byte> { 0x02, 0xFD, 0x00, 0x00, 0x07, 0x00, 0x00, 0x00, 0x01 };
        var payload = new byte[] { 0x60, 0x01, 0x00 };
        var length = (ushort)(frame.Count - 4 + 1 + payload.Length + 2);
        frame[2] = (byte)length;
        frame[3] = (byte)(length >> 8);
        var headerCrc = Checksum.CalcCrc8(frame.ToArray(), 1, frame.Count - 1);
        frame.Add(corruptHeader ? (byte)(headerCrc ^ 0x01) : headerCrc);
        frame.AddRange(payload);
        frame.Add(Checksum.CalcCrc8(payload, 0, payload.Length - 1));
        frame.Add(0x03);
        return frame.ToArray();
    }

    [Fact]
    public void LinkedFrameSplitAcrossReadsIsFoundAndABadHeaderCrcIsDropped()
    {
        var finder = new MessageFinder();
        var found = new List<byte[]>();
        finder.MessageFound += (_, bytes) => found.Add(bytes.ToArray());

        var good = LinkedFrame();
        finder.Add(good.Take(5).ToList());
        finder.Add(good.Skip(5).Concat(LinkedFrame(corruptHeader: true)).ToList());

        var message = Assert.Single(found);
        Assert.Equal(good[1..^1], message);
    }

    // The G3 mower information: each variable-length version string ends in a 0 byte and is
    // followed by its software type.
    [Fact]
    public void LegacyResponseReadsTheParametersAfterAVariableLengthString()
    {
        var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "RalretraDefinitions", "G3-Main-App.json"));
        Assert.True(new Parser().LoadModelFromJson("31.4_Main-App-G3_7.11", json).Elements.TryGetValue("DeviceInformation.GetMowerInformation", out var element));
        var payload = new byte[] { 11, 3, 0, 0x04, 0x14, 0x39, 0x30, 0, 0, 0, 0, 0, 0 }
            .Concat("7.11\0"u8.ToArray()).Concat(new byte[] { 0x0B, 0x07 })
            .Concat("1.2\0"u8.ToArray()).Concat(new byte[] { 0x02, 0x01 }).ToArray();

        new SelteDor().ByteArrayToRalretraElement(element, payload);

        Assert.Equal("7.11", element.OutParameters["mowerApplicSwVer"].ValueAsString);
        Assert.Equal((ushort)0x070B, element.OutParameters["mowerApplicSwType"].ValueAsUInt16);
        Assert.Equal("1.2", element.OutParameters["mowerBootSwVer"].ValueAsString);
        Assert.Equal((ushort)0x0102, element.OutParameters["mowerBootSwType"].ValueAsUInt16);
    }

    // A zero length means no result byte: type and length are all there is.
    [Fact]
    public void ZeroLengthResponsePayloadGivesNoDataAndAnEmptyResult()
    {
        var response = new ResponsePayload();

        Assert.Empty(response.GetData(new List<byte> { 0x12, 0x00 }));
        Assert.Equal(ResultCodes.Empty, response.Result);
    }

    private static RalretraElement G2Element(params RalretraArgument[] outParameters)
    {
        var element = new RalretraElement { Family = "G2", Command = "GetBatVolt", Protocol = { ["msgType"] = "258" } };
        foreach (var parameter in outParameters)
        {
            element.OutParameters.Add(parameter.Name, parameter);
        }
        return element;
    }

    // G2 replies carry the value big-endian, as the requests do.
    [Fact]
    public void G2ReplyValueIsReadBigEndian()
    {
        var protocol = new SelteDorG2();
        var element = G2Element(new RalretraArgument { Name = "voltage", Type = new RalretraTypeElement { SimpleType = RalretraSimpleType.UInt16 } });
        protocol.RalretraElementToByteArray(element, out _);

        protocol.Add(new byte[] { 15, 0x01, 0x02, 0x30, 0x39 }, element);

        Assert.Equal((ushort)12345, element.OutParameters["voltage"].ValueAsUInt16);
    }

    // A command without out parameters is still answered.
    [Fact]
    public void G2ReplyToACommandWithoutOutParametersIsReported()
    {
        var protocol = new SelteDorG2();
        var element = G2Element();
        ResponseOkArgs? response = null;
        protocol.HandleResponse += (_, args) => response = args;
        protocol.RalretraElementToByteArray(element, out _);

        protocol.Add(new byte[] { 15, 0x01, 0x02, 0x00, 0x00 }, element);

        Assert.Same(element, response?.Element);
    }
}
