/*
 * Reads the same firmware image from an Intel HEX file and from S-record text with HexFileReader.
 * It compares the start and end addresses and the flattened payload bytes, for both 16-bit and
 * 32-bit addressing, and checks that a record with a bad checksum throws a FormatException.
 */
using JalveLor.FirmwareUpdate;
using Xunit;

namespace Robotics.Tests;

public class HexTests
{
    private static byte[] Image(FirmwareInfo info)
    {
        // The image is split into 16-byte blocks, then only the first PayloadSize bytes of each
        // block are kept, so unused space at the end of a block is left out.
        info.SplitIntoBlocks(16);
        return info.Blocks.SelectMany(b => b.Payload.Take(b.PayloadSize)).ToArray();
    }

    [Theory]
    // 16-bit addresses: S1 records against plain Intel data records.
    [InlineData(":1000A000101112131415161718191A1B1C1D1E1FD8\n:0400B000DEADBEEF14\n:00000001FF",
        "S11300A0101112131415161718191A1B1C1D1E1FD4\r\nS10700B0DEADBEEF10\r\nS9030000FC", 0xA0u)]
    // 32-bit addresses: S3 records against an extended linear address record.
    [InlineData(":020000040800F2\n:10000000101112131415161718191A1B1C1D1E1F78\n:04001000DEADBEEFB4\n:00000001FF",
        "S0030000FC\r\nS31508000000101112131415161718191A1B1C1D1E1F6A\r\nS30908000010DEADBEEFA6\r\nS70508000000F2", 0x08000000u)]
    public void IntelHexFileAndSRecordTextGiveTheSameImage(string hex, string srec, uint start)
    {
        // CreateFirmwareInfo reads from a path, so the Intel HEX text goes through a temporary
        // file; the S-record parser takes the string directly.
        var file = Path.GetTempFileName();
        File.WriteAllText(file, hex);
        var fromHex = new FirmwareInfo();
        HexFileReader.CreateFirmwareInfo(file, fromHex);
        File.Delete(file);
        var fromSrec = new FirmwareInfo();
        HexFileReader.CreateFirmwareInfoFromString(srec, fromSrec);

        Assert.Equal(start, fromHex.StartAddress);
        // The end address is 20 past the start: one 16-byte record plus one 4-byte record.
        Assert.Equal(start + 20, fromHex.EndAddress);
        Assert.Equal((fromHex.StartAddress, fromHex.EndAddress), (fromSrec.StartAddress, fromSrec.EndAddress));
        var image = Image(fromHex);
        Assert.Equal(Enumerable.Range(0x10, 16).Select(i => (byte)i).Concat(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }), image);
        Assert.Equal(image, Image(fromSrec));
    }

    [Fact]
    public void RecordWithWrongChecksumIsRejected()
    {
        // Compared with the valid S1 record in the first case, only the final checksum byte
        // differs (11 instead of 10).
        Assert.Throws<FormatException>(() => HexFileReader.CreateFirmwareInfoFromString("S10700B0DEADBEEF11", new FirmwareInfo()));
    }
}
