using JalveLor.RalretraParser;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.G4;
using Robotics.DemoMower.Models;
using Xunit;

namespace Robotics.Tests;

public class MowerG4Tests
{
    // The demo mower's P005, as the consumer app's demo model sets it up.
    private static MowerModel P005() => new()
    {
        System = { SerialNumber = 777702904, DeviceType = 29, DeviceVariant = 4 },
        Pin = 4711,
        Battery = { BatteryLevel = 56 }
    };

    // Answers on the Main node as the demo mower's P005 definition (40.12_Main-App-P005_73.2) names
    // the values, read from the model at each call; other commands and nodes fail.
    private static SendHelper DemoSendHelper(MowerModel model, string mainNodeName = "Main")
    {
        Task<IResponse> Send(string message, IMowerNode node, int timeout)
        {
            (string, object)[] values = node?.Name != mainNodeName ? null : message switch
            {
                "System.GetSerialNumber()" => [("serialNumber", model.System.SerialNumber)],
                "System.GetModel()" => [("deviceType", model.System.DeviceType), ("deviceVariant", model.System.DeviceVariant)],
                "Security.GetPinCode()" => [("pinCode", model.Pin)],
                "Battery.GetBatteryLevel()" => [("batteryLevel", model.Battery.BatteryLevel)],
                _ => null
            };
            var response = new Response { Failed = values == null };
            foreach (var (name, value) in values ?? [])
                response[name] = new ResponseValue(new RalretraArgument { Name = name, Value = value });
            return Task.FromResult<IResponse>(response);
        }

        return new SendHelper(Send, (_, _, _) => true, (_, _, _) => true, 3000, null);
    }

    [Fact]
    public async Task P005ReadsItsInfoPinAndBatteryFromTheModel()
    {
        var model = P005();
        var p005 = new MowerP005(DemoSendHelper(model), new Version(20, 17));

        Assert.Equal(777702904u, await p005.MowerInfo.GetSerialNumber(false));
        Assert.Equal((byte)29, await p005.MowerInfo.MainBoardComponentInfo.GetDeviceType());
        Assert.Equal((byte)4, await p005.MowerInfo.MainBoardComponentInfo.GetDeviceVariant());
        Assert.Equal("4711", (await p005.Security.GetPinSecurityCode()).SecurityCode);
        Assert.Equal((byte)56, await p005.MowerStatus.GetBatteryPercent());
        model.Battery.BatteryLevel = 44;
        Assert.Equal((byte)44, await p005.MowerStatus.GetBatteryPercent());
        Assert.Same(p005.CuttingDiskMotorA, Assert.Single(p005.GetCuttingDiskMotorsForGroup()));
    }

    [Fact]
    public async Task ANodeTheMowerLacksGivesNoValues()
    {
        var mower = new MowerG4(DemoSendHelper(P005(), mainNodeName: "Wifi-BLE"));

        Assert.Null(await mower.MowerInfo.GetSerialNumber(false));
        Assert.Null(await mower.MowerInfo.MainBoardComponentInfo.GetDeviceType());
        Assert.Null(await new Security(DemoSendHelper(P005(), "Wifi-BLE"), null, null, new MowerNode(40, "Main")).GetPinSecurityCode());
    }
}
