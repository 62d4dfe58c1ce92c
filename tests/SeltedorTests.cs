using JalveLor.Protocols.Seltedor;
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
}
