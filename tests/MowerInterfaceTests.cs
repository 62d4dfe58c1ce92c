using JalveLor.RalretraParser;
using JalveLor.Robotics.Enumerations;
using JalveLor.Robotics.Models.Snapshot.DeviceInformation;
using JalveLor.Robotics.Models.Snapshot.Timer;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.G3;
using JalveLor.Robotics.MowerInterface.Snapshot;
using JalveLor.Robotics.MowerInterface.TimeTable;
using Xunit;

namespace Robotics.Tests;

public class MowerInterfaceTests
{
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
        var g4 = MakeResponse(("time", 1700000000u), ("code", (ushort)512), ("severity", (byte)2), ("datetimeevent", 5u));
        var message = SnapshotPropertyApplicator.Applicator<MowerPublic>(g4, Generation.G4);
        Assert.Equal(1700000000u, message.DatetimeEvent);
        Assert.Equal(512, message.MessageCode);
        Assert.Equal(2, message.Severity);

        var g3 = SnapshotPropertyApplicator.Applicator<MowerPublic>(g4, Generation.G3);
        Assert.Equal(5u, g3.DatetimeEvent);
        Assert.Equal(0, g3.MessageCode);
    }

    [Fact]
    public void TimeTableTranslatesToCalendarTasksAndBack()
    {
        var tasks = new List<CalendarTask>
        {
            new() { Start = new CalendarTaskTime(570), End = new CalendarTaskTime(1440), Enabled = true, EnabledWeekDays = { DayOfWeek.Monday, DayOfWeek.Sunday } },
            new() { Start = new CalendarTaskTime(60), End = new CalendarTaskTime(120), EnabledWeekDays = { DayOfWeek.Wednesday } }
        };

        var timeTable = TimeTableTranslator.TranslateCalenderTasksToTimeTable(tasks);
        Assert.Equal((570, 1440, 1 | 64, 1), (timeTable.Starttimerminutes0, timeTable.Stoptimerminutes0, timeTable.Starttimerdays0, timeTable.Starttimermodes0));
        Assert.Equal(0, timeTable.Starttimerdays2);

        var back = TimeTableTranslator.TranslateTimeTableToCalenderTasks(timeTable);
        Assert.Equal(2, back.Count);
        Assert.Equal(("09:30", "24:00", true), (back[0].Start.ToString(), back[0].End.ToString(), back[0].Enabled));
        Assert.Equal(new[] { DayOfWeek.Monday, DayOfWeek.Sunday }, back[0].EnabledWeekDays);
        Assert.Equal(("01:00", "02:00", false, DayOfWeek.Wednesday), (back[1].Start.ToString(), back[1].End.ToString(), back[1].Enabled, back[1].EnabledWeekDays.Single()));
    }

    [Fact]
    public async Task ComponentReadsThroughSendHelperAndKeepsValuesUntilExpiry()
    {
        var sent = new List<string>();
        var sendHelper = new SendHelper((message, node, timeoutMs) =>
        {
            sent.Add(message);
            return Task.FromResult<IResponse>(MakeResponse(("mowertemp", (short)123)));
        }, (family, command, node) => true, (command, node, outParameters) => true, 300, null);

        var sensor = new FrostSensor(sendHelper, true, TimeSpan.FromMilliseconds(200));
        Assert.Equal(12.3f, await sensor.GetTemperature());
        Assert.Equal(12.3f, await sensor.GetTemperature());
        Assert.Equal(new[] { "RealTimeData.GetSensorData()" }, sent);

        await Task.Delay(300);
        Assert.Equal(12.3f, await sensor.GetTemperature());
        Assert.Equal(2, sent.Count);

        var uncached = new FrostSensor(sendHelper, false, TimeSpan.FromMinutes(1));
        await uncached.GetTemperature();
        await uncached.GetTemperature();
        Assert.Equal(4, sent.Count);
    }
}
