/*
 * Connects a demo mower whose main node is a G3 board through MowerG4Tests.ConnectAsync and
 * exercises the resulting mower object. The first test reads serial number, device type, variant,
 * group and bundle version. The second uses a node definition without the G3 reads, so those reads
 * fall back to null or the given default. The third runs a main software update from an Intel HEX
 * file that IntelHex and Record generate, and then tries a missing file. Each test disposes the
 * demo mower and the AlleZo connection it received.
 */
using JalveLor.FirmwareUpdate;
using JalveLor.Interfaces;
using JalveLor.Robotics.MowerInterface.G3;
using JalveLor.Robotics.MowerInterface.G3.Components;
using Robotics.DemoMower.Models;
using Xunit;

namespace Robotics.Tests;

/// <summary>
/// A demo mower whose main node is a G3 board (node type 31, the G3 definition), connected as the
/// app's connection does, stands for a G3 mower.
/// </summary>
public class MowerG3Tests
{
    /// <summary>
    /// The version string selects the node's definition, and callers can pass another one to change
    /// which commands the node answers.
    /// </summary>
    private static MowerModel G3(string ralretraVersion = "31.4_Main-App-G3_7.11") => new()
    {
        System = { SerialNumber = 190412345, DeviceType = 11, DeviceVariant = 3 },
        Nodes = { new(31, "Main", ralretraVersion) }
    };

    [Fact]
    public async Task G3ModelReadsMowerInfoFromTheDemoMower()
    {
        var (demoMower, alleZo, mower) = await MowerG4Tests.ConnectAsync(G3());
        using (demoMower)
        using (alleZo)
        {
            var info = Assert.IsType<MowerG3>(mower).MowerInfo;
            var mainBoard = Assert.IsType<MainboardComponent>(info.MainBoardComponentInfo);
            Assert.Equal(190412345u, await info.GetSerialNumber(false));
            // The model sets only the type and the variant, and the device group reads back as 0.
            Assert.Equal(((byte?)11, (byte?)3, (byte?)0), (await mainBoard.GetDeviceType(), await mainBoard.GetDeviceVariant(), await mainBoard.GetDeviceGroup()));
            Assert.False(await mainBoard.GetIsClassicModel(true));
            // The read succeeds with an empty string, so the "unknown" default is not used. Where
            // the read fails, the default comes back instead.
            Assert.Equal("", await info.GetBundleVersion("unknown"));
        }
    }

    // A G3 main node whose definition lacks the G3 reads: their failed replies give no values.
    [Fact]
    public async Task FailedRepliesGiveNoClassicFlagAndTheDefaultBundleVersion()
    {
        var (demoMower, alleZo, mower) = await MowerG4Tests.ConnectAsync(G3("51.1_Wifi-BLE-App_73.2"));
        using (demoMower)
        using (alleZo)
        {
            var mainBoard = (MainboardComponent)mower.MowerInfo.MainBoardComponentInfo;
            Assert.Null(await mainBoard.GetIsClassicModel(true));
            Assert.Null(await mower.MowerInfo.GetSerialNumber());
            Assert.Equal("unknown", await mower.MowerInfo.GetBundleVersion("unknown"));
            // An empty list is passed in, and an empty board collection is expected back.
            Assert.Empty(await mower.GetMowerBoardCollection([]));
        }
    }

    [Fact]
    public async Task MainSoftwareUpdateFromIntelHexRunsThroughTheDemoMower()
    {
        var (demoMower, alleZo, _) = await MowerG4Tests.ConnectAsync(G3());
        using (demoMower)
        using (alleZo)
        {
            var hexFile = Path.GetTempFileName();
            // The file holds 1024 bytes at 0x08000000: one address record, 64 data records and the
            // end record.
            File.WriteAllText(hexFile, IntelHex(0x08000000, 1024));
            var update = new SoftwareUpdate(alleZo);
            var progress = new List<int>();
            var completed = false;
            update.SoftwareUpdateProgress += (_, p) => progress.Add(p);
            update.SoftwareUpdateCompleted += (_, _) => completed = true;

            Assert.True(update.Execute(hexFile, SoftwareType.Main));
            Assert.Equal(100, progress.Last());
            Assert.True(completed);

            // The failure handler is attached only after the successful run, so that run could not
            // record a failure here.
            string failure = null;
            update.SoftwareUpdateFailed += (_, m) => failure = m;
            Assert.False(update.Execute(hexFile + ".missing", SoftwareType.Main));
            Assert.Equal("Firmware file not found!", failure);
            File.Delete(hexFile);
        }
    }

    // An extended linear address record, then data records of 16 bytes each.
    private static string IntelHex(uint address, int length)
    {
        // An extended linear address record (type 4) carries the upper 16 bits; for 0x08000000 its
        // data bytes are 0x08 and 0x00.
        var lines = new List<string> { Record(0, 4, [(byte)(address >> 24), (byte)(address >> 16)]) };
        for (var offset = 0; offset < length; offset += 16)
            lines.Add(Record((ushort)(address + offset), 0, Enumerable.Range(offset, 16).Select(i => (byte)i).ToArray()));
        lines.Add(":00000001FF");
        return string.Join("\n", lines);
    }

    private static string Record(ushort address, byte type, byte[] data)
    {
        // Each record is laid out as byte count, address high byte, address low byte and record
        // type, followed by the data.
        var bytes = new byte[] { (byte)data.Length, (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
        // The checksum is the two's complement of the byte sum modulo 256. For example, 02 00 00
        // 04 08 00 sums to 0x0E, giving F2; a sum of exactly 0x00 gives 0x100, which wraps to 00.
        return ":" + Convert.ToHexString(bytes) + ((byte)(0x100 - bytes.Sum(b => b) % 0x100)).ToString("X2");
    }
}
