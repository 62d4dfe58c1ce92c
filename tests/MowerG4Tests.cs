/*
 * Connects an in-process demo mower through the Seltedor protocol and checks what the G4 mower
 * interface built on that connection reports. ConnectAsync creates the demo mower from a
 * MowerModel, opens an AlleZo on its serial IO and gives MowerInitializer a send delegate. That
 * delegate, Send, routes each message to the device or to a linked node matched by name and type.
 * The tests read through the returned IMower. The model object stays shared with the running demo
 * mower, so values changed on it after connecting are seen by the next read.
 */
using JalveLor.AlleZo;
using JalveLor.Protocols.Creators;
using JalveLor.RalretraParser;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.MowerInterface.G4;
using Robotics.DemoMower.Models;
using Xunit;

namespace Robotics.Tests;

public class MowerG4Tests
{
    // The demo mower's P005, as the consumer app's demo model sets it up.
    private static MowerModel P005(byte mainBoardMinor = 17) => new()
    {
        System = { SerialNumber = 777702904, DeviceType = 29, DeviceVariant = 4 },
        Pin = 4711,
        SecurityCode = "K7Q2M9X4B8T3",
        Battery = { BatteryLevel = 56 },
        Nodes =
        {
            new(40, "Main", "40.12_Main-App-P005_73.2", 0, null, new(20, mainBoardMinor)),
            new(51, "Wifi-BLE", "51.1_Wifi-BLE-App_73.2", 0, null, new(20, 21))
        }
    };

    // Sends to the linked node named, or to the device, as the app's mower interface helper does;
    // a node the mower lacks gives a failed response.
    private static async Task<IResponse> Send(AlleZo alleZo, string message, IMowerNode node, int timeout)
    {
        // A null node means the device itself. Otherwise the first linked node whose Name and Type
        // both match is used. A mismatch in either leaves FirstOrDefault null, and the cast keeps
        // it null.
        var target = node == null ? alleZo : alleZo.LinkHost.Nodes.FirstOrDefault(n => n.Name == node.Name && n.Type == node.Type) as IAlleZo;
        if (target == null) return new Response { Failed = true };

        var element = await target.SendAsync(message, CancellationToken.None, timeout, true);
        // Any result other than Ok marks the response failed. The out parameters are copied either
        // way.
        var response = new Response { Failed = element.ResponseResult != ResponseResult.Ok };
        foreach (var parameter in element.OutParameters)
            response.Add(parameter.Key, new ResponseValue(parameter.Value));
        return response;
    }

    internal static async Task<(DemoMower.DemoMower DemoMower, AlleZo AlleZo, IMower Mower)> ConnectAsync(MowerModel model)
    {
        var demoMower = await DemoMower.DemoMower.CreateAsync(model);
        var alleZo = new AlleZo(null, null, null);
        alleZo.Init(demoMower.SerialIo, null);
        // The connection must be Connected before the initializer runs, since every query it makes
        // goes through Send on this AlleZo.
        Assert.Equal(AlleZoConnectionStatus.Connected, await alleZo.OpenAsync(new SeltedorCreator()));
        // The same two lambdas that return false and the same 3000 are given to SendHelper in
        // ANodeTheMowerLacksGivesNoValues.
        var mower = await MowerInitializer.InitializeMower(alleZo, (message, node, timeout) => Send(alleZo, message, node, timeout),
            (_, _, _) => false, (_, _, _) => false, 3000);
        // The caller owns both the demo mower and the AlleZo and disposes them with using blocks.
        return (demoMower, alleZo, mower);
    }

    [Fact]
    public async Task DemoP005GivesTheG4ModelReadingInfoSecurityCodeAndBatteryFromTheModel()
    {
        var model = P005();
        var (demoMower, alleZo, mower) = await ConnectAsync(model);
        using (demoMower)
        using (alleZo)
        {
            Assert.IsType<MowerP005>(mower);
            Assert.Equal(777702904u, await mower.MowerInfo.GetSerialNumber(false));
            Assert.Equal((byte)29, await mower.MowerInfo.MainBoardComponentInfo.GetDeviceType());
            Assert.Equal((byte)4, await mower.MowerInfo.MainBoardComponentInfo.GetDeviceVariant());
            Assert.Equal("K7Q2M9X4B8T3", (await mower.Security.GetPinSecurityCode()).SecurityCode);
            Assert.Equal((byte)56, await mower.MowerStatus.GetBatteryPercent());
            // The model's battery level is changed after connecting. The next read returns 44, so
            // the percentage is fetched on each call and not kept from the first read.
            model.Battery.BatteryLevel = 44;
            Assert.Equal((byte)44, await mower.MowerStatus.GetBatteryPercent());
            Assert.True(await mower.MowerStatus.KeepAlive());
        }
    }

    [Fact]
    public async Task ANodeTheMowerLacksGivesNoValues()
    {
        var (demoMower, alleZo, mower) = await ConnectAsync(P005());
        using (demoMower)
        using (alleZo)
        {
            // Type 42 matches neither model node (40 and 51), so Send finds no linked node and
            // returns a failed response without sending anything.
            var bms = new MowerNode(42, "BMS");
            var sendHelper = new SendHelper((message, node, timeout) => Send(alleZo, message, node, timeout),
                (_, _, _) => false, (_, _, _) => false, 3000, alleZo);
            // Each reader built directly on that node answers the failed response with null, and
            // the board collection for it is empty.
            Assert.Null(await new Security(sendHelper, null, null, bms).GetPinSecurityCode());
            Assert.Null(await new Battery(sendHelper, bms, true, TimeSpan.Zero).GetVoltage());
            Assert.Empty(await mower.GetMowerBoardCollection(new[] { bms }));
        }
    }

    // Main board 20.15 has no WifiBle component.
    [Fact]
    public async Task P005OnMainBoard2015IgnoresAWifiEvent()
    {
        var (demoMower, alleZo, mower) = await ConnectAsync(P005(15));
        using (demoMower)
        using (alleZo)
        {
            Assert.IsType<MowerP005>(mower);
            // Record.Exception returns null only when HandleEvent finishes without throwing.
            Assert.Null(Record.Exception(() => mower.HandleEvent("Wifi", "ConnectionChanged")));
        }
    }
}
