/*
 * Tests for the mower interface components, run without a mower. MakeResponse builds replies from
 * name/value pairs. Replying wraps a table of replies in a SendHelper whose send delegate can log
 * every command string, so tests assert on the exact commands sent as well as on the values read
 * back. The other tests cover snapshot filling by generation, time table translation, map loading,
 * and G3 and G4 value conversions.
 */
using System.Globalization;
using JalveLor.RalretraParser;
using JalveLor.Robotics.Map;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.DriveSettings;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;
using JalveLor.Robotics.Models.Snapshot.Timer;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G3;
using JalveLor.Robotics.MowerInterface.G3.Components;
using JalveLor.Robotics.MowerInterface.Snapshot;
using JalveLor.Robotics.MowerInterface.TimeTable;
using Xunit;
using G4 = JalveLor.Robotics.MowerInterface.G4;

namespace Robotics.Tests;

public class MowerInterfaceTests
{
    /// <summary>
    /// Each pair becomes a RalretraArgument stored under its own name, which is how components look
    /// values up.
    /// </summary>
    private static Response MakeResponse(params (string Key, object Value)[] values)
    {
        var response = new Response();
        foreach (var (key, value) in values)
            response[key] = new ResponseValue(new RalretraArgument { Name = key, Value = value });
        return response;
    }

    [Fact]
    public void ApplicatorFillsSnapshotByGenerationKeyElseJsonName()
    {
        // The reply holds both the G4 keys (time, code, severity) and the key "datetimeevent".
        var g4 = MakeResponse(("time", 1700000000u), ("code", (ushort)512), ("severity", (byte)2), ("datetimeevent", 5u));
        var message = SnapshotPropertyApplicator.Applicator<MowerPublic>(g4, Generation.G4);
        // For G4, DatetimeEvent must come from "time" (1700000000) and not from "datetimeevent"
        // (5).
        Assert.Equal(1700000000u, message.DatetimeEvent);
        Assert.Equal(512, message.MessageCode);
        Assert.Equal(2, message.Severity);

        // For G3, DatetimeEvent is expected to come from "datetimeevent", and MessageCode, with no
        // key it reads, stays 0.
        var g3 = SnapshotPropertyApplicator.Applicator<MowerPublic>(g4, Generation.G3);
        Assert.Equal(5u, g3.DatetimeEvent);
        Assert.Equal(0, g3.MessageCode);
    }

    [Fact]
    public void TimeTableTranslatesToCalendarTasksAndBack()
    {
        // Times are minutes since midnight: 570 is 09:30 and 1440 is 24:00. The second task is
        // left disabled.
        var tasks = new List<CalendarTask>
        {
            new() { Start = new CalendarTaskTime(570), End = new CalendarTaskTime(1440), Enabled = true, EnabledWeekDays = { DayOfWeek.Monday, DayOfWeek.Sunday } },
            new() { Start = new CalendarTaskTime(60), End = new CalendarTaskTime(120), EnabledWeekDays = { DayOfWeek.Wednesday } }
        };

        var timeTable = TimeTableTranslator.TranslateCalenderTasksToTimeTable(tasks);
        // Days are bit flags, and Monday plus Sunday is expected as 1 | 64 = 65. The enabled task
        // gets mode 1.
        Assert.Equal((570, 1440, 1 | 64, 1), (timeTable.Starttimerminutes0, timeTable.Stoptimerminutes0, timeTable.Starttimerdays0, timeTable.Starttimermodes0));
        // The third slot is unused, so it has no days.
        Assert.Equal(0, timeTable.Starttimerdays2);

        var back = TimeTableTranslator.TranslateTimeTableToCalenderTasks(timeTable);
        // The disabled task must come back too, with Enabled false.
        Assert.Equal(2, back.Count);
        Assert.Equal(("09:30", "24:00", true), (back[0].Start.ToString(), back[0].End.ToString(), back[0].Enabled));
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Sunday }, back[0].EnabledWeekDays);
        Assert.Equal(("01:00", "02:00", false, DayOfWeek.Wednesday), (back[1].Start.ToString(), back[1].End.ToString(), back[1].Enabled, back[1].EnabledWeekDays.Single()));
    }

    [Fact]
    public async Task ComponentReadsThroughSendHelperAndKeepsValuesUntilExpiry()
    {
        var sent = new List<string>();
        // Every send is logged and answered with a raw temperature of 123.
        var sendHelper = new SendHelper((message, node, timeoutMs) =>
        {
            sent.Add(message);
            return Task.FromResult<IResponse>(MakeResponse(("mowertemp", (short)123)));
        }, (family, command, node) => true, (command, node, outParameters) => true, 300, null);

        // Caching is on with a 200 ms lifetime. The raw 123 is expected to read as 12.3.
        var sensor = new FrostSensor(sendHelper, true, TimeSpan.FromMilliseconds(200));
        Assert.Equal(12.3f, await sensor.GetTemperature());
        Assert.Equal(12.3f, await sensor.GetTemperature());
        // The second read came from the cache, so only one command was sent.
        Assert.Equal(new[] { "RealTimeData.GetSensorData()" }, sent);

        // Waiting 300 ms outlives the 200 ms lifetime, so the next read must send again.
        await Task.Delay(300);
        Assert.Equal(12.3f, await sensor.GetTemperature());
        Assert.Equal(2, sent.Count);

        var uncached = new FrostSensor(sendHelper, false, TimeSpan.FromMinutes(1));
        await uncached.GetTemperature();
        await uncached.GetTemperature();
        // Without caching, each of the two reads sends, which brings the total from 2 to 4.
        Assert.Equal(4, sent.Count);
    }

    // Replies by message; any other message gets an empty reply that did not fail.
    private static SendHelper Replying(Dictionary<string, Response> replies, List<string> sent = null) =>
        new((message, node, timeoutMs) =>
        {
            sent?.Add(message);
            // An unknown message gets an empty Response, not null.
            return Task.FromResult<IResponse>(replies.TryGetValue(message, out var reply) ? reply : new Response());
        }, (family, command, node) => true, (command, node, outParameters) => true, 300, null);

    [Fact]
    public async Task DecimalValuesAreReadTheSameInACommaCulture()
    {
        var sendHelper = Replying(new() { ["Battery.GetVoltage()"] = MakeResponse(("voltage", "18.5")) });
        var culture = CultureInfo.CurrentCulture;
        // In de-DE the comma is the decimal separator, so a culture-bound parse would misread
        // "18.5".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal(18.5f, await sendHelper.GetNullableSingle("Battery.GetVoltage()", "voltage"));
        }
        finally
        {
            // The culture is restored in finally so that later code on this thread does not run in
            // de-DE.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task G3BootSoftwareTypeIsReadAsText()
    {
        var sendHelper = Replying(new() { ["DeviceInformation.GetMowerInformation()"] = MakeResponse(("mowerBootSwType", "3.1")) });
        // The boot software type must come back verbatim as text, not parsed as a number.
        Assert.Equal("3.1", await new MainboardComponent(sendHelper, true, TimeSpan.FromMinutes(1)).GetBootSoftwareType());
    }

    [Fact]
    public async Task G3DisplayBoardTypeZeroIsCorrectedFromTheMainBoard()
    {
        // The display reports board type "0.0", so its board id has to be derived from the
        // main-board reply. The test expects 21.1 from that reply.
        var sendHelper = Replying(new()
        {
            ["DeviceInformation.GetMmiInformation()"] = MakeResponse(("MMIBoardType", "0.0"), ("MMISwType", "32.2")),
            ["DeviceInformation.GetMowerInformation()"] = MakeResponse(("mainBoardType", "20.4"), ("mowerApplicSwType", "31.4"))
        });
        var mowerInfo = new MowerInfo(sendHelper, null, true, TimeSpan.FromMinutes(1));
        var display = new DisplayComponent(mowerInfo, sendHelper, true, TimeSpan.FromMinutes(1));
        Assert.Equal(new Version(21, 1), await display.GetBoardId());
    }

    [Fact]
    public async Task G3GpsCoordinateWithNoDegreeDigitsIsRead()
    {
        // The reply holds 30 whole minutes and 5 decimal-minute units with no degree digits. The
        // expected value is 30.5 minutes, which is 30.5 / 60 ≈ 0.5083 degrees, compared to 9
        // decimal places.
        var sendHelper = Replying(new() { ["RealTimeData.GetGPSData()"] = MakeResponse(("longitudedegreeminute", 30u), ("longitudedecimalminute", 5u)) });
        var gps = new Gps(() => Task.FromResult(new MowerState()), sendHelper, true, TimeSpan.FromMinutes(1));
        Assert.Equal(30.5 / 60, (double)await gps.GetLongitude(), 9);
    }

    [Fact]
    public async Task G4HdopOfOneWithA3DFixIsAGoodSignal()
    {
        var sendHelper = Replying(new()
        {
            ["Gnss.GetPvtData()"] = MakeResponse(("gpsFix", (byte)3)),
            ["Gnss.GetGpsHdop()"] = MakeResponse(("gpsHdop", (byte)1))
        });
        var gps = new G4.Gps(() => Task.FromResult(new MowerState()), sendHelper, null, null, false, TimeSpan.Zero);
        // A fix of 3 together with an HDOP of 1 must rate as GoodSignal.
        Assert.Equal(GpsSignalStatus.GoodSignal, await gps.GetSignalStatus());
    }

    // A snapshot's follow wire out entry: its enable flag goes to startPositionEnable, not its start position id.
    [Fact]
    public async Task G3SnapshotFollowWireOutSendsTheEnableFlagAsStartPositionEnable()
    {
        var sent = new List<string>();
        // Every command gets an empty reply, so only the sent strings matter here.
        var sendHelper = Replying(new(), sent);
        var mowerInfo = new MowerInfo(sendHelper, null, true, TimeSpan.FromMinutes(1));
        var settings = new MowerSettings(new LoopSensor(() => Task.FromResult(new MowerState()), sendHelper, LoopSensorType.LoopSensorA, true, TimeSpan.FromMinutes(1)),
            mowerInfo, sendHelper, true, TimeSpan.FromMinutes(1));
        var snapshot = new SnapshotModel { DrivingSettings = new DrivingSettings
        {
            FollowWireOut = [new FollowWireOut { StartPositionId = 3, LoopWire = 1, RunningDistance = 200, Proportion = 50, StartPositionEnable = 1 }]
        } };

        await settings.TransferMowerSettings(snapshot);

        // The fifth argument must carry the entry's StartPositionEnable (1), not its
        // StartPositionId (3).
        Assert.Contains(sent, m => m.StartsWith("DrivingSettings.SetFollowWireOut(startPositionId:3, loopWire:1, runningDistance:200, proportion:50, startPositionEnable:1,"));
    }

    // A map whose first slot holds block 0 (top left) and whose second slot holds block 33.
    [Fact]
    public async Task MapBlockAtPositionZeroKeepsItsPlaceAndData()
    {
        var bytes = new byte[15972];
        bytes[0] = 10;
        bytes[506 + 2] = 33;
        bytes[602] = 1;
        bytes[602 + 256] = 2;

        var map = new MowerMap();
        // LoadMap must keep the first slot's data at the top-left cell (0, 0) rather than drop
        // block 0. The second slot's data is expected at (16, 16).
        await map.LoadMap(bytes);
        Assert.Equal(((byte?)1, (byte?)2), (map.GetValueFromLayer(0, 0, MapLayerType.Grass), map.GetValueFromLayer(16, 16, MapLayerType.Grass)));
    }

    [Fact]
    public async Task G4FileWriteSendsTheStreamFromItsPositionOnly()
    {
        var sent = new List<string>();
        // Open answers with file handle 7, and the Write command must then use that handle.
        var sendHelper = Replying(new() { ["FileSystem.Open(volume:0, read:0, write:1, writeMode:1, create:1, path:/a.txt)"] = MakeResponse(("file", 7u)) }, sent);
        // The position is 2, so only bytes 3, 4 and 5 should be sent: length 3, with data hex
        // 030405.
        var stream = new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }) { Position = 2 };

        // The 2-second token bounds the whole write.
        var result = await new G4.FileSystem(sendHelper, new MowerNode(40, "Main"), null).Write(stream, "/a.txt", new CancellationTokenSource(2000).Token);
        Assert.True(result.Success);
        Assert.Equal(new[] { "FileSystem.Write(file: 7, length: 3, data:030405)" }, sent.Where(m => m.StartsWith("FileSystem.Write")));
    }

    [Fact]
    public async Task G4WheelStoppedFromPowerIsNotPoweredAgain()
    {
        var sent = new List<string>();
        var node = new MowerNode(39, "MotorControl");
        var wheels = new G4.WheelMotor(() => Task.FromResult(new MowerState()), Replying(new(), sent), node, node, false, true, TimeSpan.Zero);
        Assert.True(await wheels.SetWheelMotorsPower(40));

        sent.Clear();
        // Stopping after power 40 must send power 0 to index 1 and then to index 0, in that order.
        // It must send no other SetPower command.
        Assert.True(await wheels.SetWheelMotorsPower(0));
        Assert.Equal(new[] { "WheelController.SetPower(index: 1, power: 0)", "WheelController.SetPower(index: 0, power: 0)" },
            sent.Where(m => m.StartsWith("WheelController.SetPower")));
    }
}
