/*
 * Feeds the bus MessageFinder hand-built frames and counts what it reports: an escaped frame split
 * across reads, a frame with a bad checksum, a master request, and a truncated frame ending in an
 * escape. Frame builds each one by appending the Fletcher check bytes to the payload, putting
 * start and end markers around it, and replacing any marker byte inside with the escape byte
 * followed by that byte XORed with byteModifier.
 */
using JalveLor.Wheeled.BeldedorBusTranseiver;
using Xunit;

namespace Robotics.Tests;

public class WheeledFrameTests
{
    // A frame from the slave node (0x60), with the Fletcher check bytes and the escaping the bus uses.
    private static List<byte> Frame(byte[] payload, bool corrupt = false)
    {
        var checksum = new Checksum();
        ushort sum = 0;
        checksum.CalcCheckSum(payload, payload.Length, ref sum);
        checksum.CalCheckBytes(sum, out var cb0, out var cb1);
        var message = payload.Concat(new[] { cb0, cb1 }).ToArray();
        // Flipping a bit after the check bytes are computed makes the checksum mismatch; index 3
        // is a payload byte in every call.
        if (corrupt) message[3] ^= 0x01;
        var frame = new List<byte> { MessageFinder.startOfFrame };
        foreach (var b in message)
        {
            // The check bytes pass through this loop too, so they are escaped like the payload.
            if (b is MessageFinder.startOfFrame or MessageFinder.endOfFrame or MessageFinder.dataLinkEscape)
                frame.AddRange(new[] { MessageFinder.dataLinkEscape, (byte)(b ^ MessageFinder.byteModifier) });
            else
                frame.Add(b);
        }
        frame.Add(MessageFinder.endOfFrame);
        return frame;
    }

    [Fact]
    public void EscapedFrameSplitAcrossReadsIsFoundWithItsChecksum()
    {
        var finder = new MessageFinder();
        var found = new List<byte[]>();
        finder.MessageFound += (_, m) => found.Add(m);
        var payload = new byte[] { 0x60, 0x01, 0x05, 0x7F, 0x7D, 0x00, 0x11 };
        var frame = Frame(payload);

        // Splitting after five bytes lands mid-frame, so the finder has to keep the partial bytes
        // between Add calls.
        finder.Add(frame.Take(5).ToList());
        finder.Add(frame.Skip(5).ToList());

        var message = Assert.Single(found);
        // Only the payload prefix is compared, so the reported message may also carry the check
        // bytes.
        Assert.Equal(payload, message.Take(payload.Length));
    }

    [Fact]
    public void CorruptedFrameAndMasterRequestAreNotPassedOn()
    {
        var finder = new MessageFinder();
        var found = 0;
        var requests = 0;
        finder.MessageFound += (_, _) => found++;
        finder.MasterRequestReceived += (_, _) => requests++;

        finder.Add(Frame(new byte[] { 0x60, 0x01, 0x05, 0x01, 0x02, 0x00, 0x11 }, corrupt: true));
        // requestCommand in the third byte makes this a master request, expected on
        // MasterRequestReceived and not on MessageFound.
        finder.Add(Frame(new byte[] { 0x60, 0x01, MessageFinder.requestCommand, 0x01, 0x02, 0x00, 0x11 }));

        Assert.Equal(0, found);
        Assert.Equal(1, requests);
    }

    [Fact]
    public void FrameEndingInAnEscapeIsDroppedAndTheNextFrameIsFound()
    {
        var finder = new MessageFinder();
        var found = 0;
        finder.MessageFound += (_, _) => found++;

        // The escape right before endOfFrame leaves nothing to unescape; this frame must be
        // dropped without losing the next one.
        finder.Add(new List<byte> { MessageFinder.startOfFrame, 0x60, 0x01, MessageFinder.dataLinkEscape, MessageFinder.endOfFrame });
        finder.Add(Frame(new byte[] { 0x60, 0x01, 0x05, 0x01, 0x02, 0x00, 0x11 }));

        Assert.Equal(1, found);
    }
}
