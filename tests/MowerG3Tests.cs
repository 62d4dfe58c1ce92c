using JalveLor.RalretraParser;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G3;
using JalveLor.Robotics.MowerInterface.G3.Components;
using Xunit;

namespace Robotics.Tests;

/// <summary>
/// No part of the project simulates a G3 mower, so the send delegate SendHelper is given answers
/// the text commands as a G3 mower would; a command it has no answer for fails.
/// </summary>
public class MowerG3Tests
{
    private readonly Dictionary<string, Response> _replies = new();
    private readonly List<string> _sent = new();

    private void Answer(string command, params (string Key, string Value)[] values)
    {
        var response = new Response();
        foreach (var (key, value) in values)
            response[key] = new ResponseValue(new RalretraArgument { Name = key, Value = value });
        _replies[command] = response;
    }

    private Task<IResponse> Send(string message, IMowerNode node, int timeoutMs)
    {
        _sent.Add(message);
        return Task.FromResult<IResponse>(_replies.TryGetValue(message, out var reply) ? reply : new Response { Failed = true });
    }

    // A device that can't be linked gets the G3 model, as the app's connection builds it.
    private MowerG3 Mower() => Assert.IsType<MowerG3>(MowerInitializer.InitializeMower(
        new SendHelper(Send, (_, _, _) => true, (_, _, _) => true, 1000, null), (0, 0), [], isLinkable: false));

    private void AnswerMainBoard()
    {
        Answer("DeviceInformation.GetDeviceIdentification()", ("mowerSerialNo", "190412345"));
        Answer("DeviceInformation.GetMowerInformation()", ("mowerDeviceType", "11"), ("mowerVariantType", "3"),
            ("deviceTypeGroup", "2"), ("mainBoardType", "20.4"), ("mainBoardPCBASerialNo", "778899"),
            ("mainBoardProdTime", "2019-04-01 10:00:00"), ("mowerApplicSwVer", "7.11.2"));
    }

    [Fact]
    public async Task G3ModelReadsMowerInfoAndClassicFlagFromTheMower()
    {
        AnswerMainBoard();
        Answer("DeviceInformation.GetIsClassicModel()", ("isClassicModel", "1"));
        Answer("DeviceInformation.GetSwBundleVersionString()", ("versionString", "G3-7.11"));
        var mower = Mower();

        var info = mower.MowerInfo;
        var mainBoard = Assert.IsType<MainboardComponent>(info.MainBoardComponentInfo);
        Assert.Equal(190412345u, await info.GetSerialNumber(false));
        Assert.Equal(((byte?)11, (byte?)3, (byte?)2), (await mainBoard.GetDeviceType(), await mainBoard.GetDeviceVariant(), await mainBoard.GetDeviceGroup()));
        Assert.True(await mainBoard.GetIsClassicModel(true));
        Assert.Equal("G3-7.11", await info.GetBundleVersion());

        // Only the main board answers; the other boards' failed replies leave them out.
        var board = Assert.Single(await mower.GetMowerBoardCollection([]));
        Assert.Equal((new Version(20, 4), 778899ul, "Main"), (board.BoardType, board.SerialNumber, board.NodeName));
    }

    [Fact]
    public async Task FailedRepliesGiveNoClassicFlagAndTheDefaultBundleVersion()
    {
        var mower = Mower();

        var mainBoard = (MainboardComponent)mower.MowerInfo.MainBoardComponentInfo;
        Assert.Null(await mainBoard.GetIsClassicModel(true));
        Assert.Null(await mower.MowerInfo.GetSerialNumber());
        Assert.Equal("unknown", await mower.MowerInfo.GetBundleVersion("unknown"));
        Assert.Empty(await mower.GetMowerBoardCollection([]));
    }

    [Fact]
    public async Task MowerStateComesFromSensorBitsAndThePinHostMessage()
    {
        Answer("RealTimeData.GetSensorData()", ("stopbutton", "0"), ("lift", "4"), ("collision", "0"));
        Answer("CurrentStatus.GetStatus()", ("hostMessage", "39"));

        var state = await Mower().MowerInfo.GetMowerState();

        Assert.Equal((false, true, false, true), (state.StopButtonActive, state.Lifted, state.Collision, state.Locked));
    }

    [Fact]
    public async Task GardenShapeIsReadFromSubareaZeroAndNotWrittenWhenTheReadFailed()
    {
        var settings = Mower().Settings;
        Assert.False(await settings.SetGardenShape(GardenShape.Open));
        Assert.DoesNotContain(_sent, m => m.StartsWith("DrivingSettings.SetSubareaSettings"));

        Answer("DrivingSettings.GetSubareaSettings(subareaId:0)", ("gardenShape", "2"), ("localIntCutLevel", "3"),
            ("cutCurrentIntTime", "60"), ("maxConfigWheelSpeed", "40"), ("localIntCutEnable", "1"));
        Answer("DrivingSettings.SetSubareaSettings(subareaId:0, gardenShape:0, localIntCutLevel:3, cutCurrentIntTime:60, maxConfigWheelSpeed:40, localIntCutEnable:1)");

        Assert.Equal(GardenShape.Complex, await settings.GetGardenShape());
        Assert.True(await settings.SetGardenShape(GardenShape.Open));
    }
}
