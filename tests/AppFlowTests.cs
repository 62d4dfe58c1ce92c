using Bunit;
using CommunityToolkit.Mvvm.Messaging;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Robotics.ConsumerProgramming.Components;
using Robotics.ConsumerProgramming.Components.Pages;
using Robotics.ConsumerProgramming.Components.ViewComponents;
using Robotics.ConsumerProgramming.DemoMower.Models;
using Robotics.ConsumerProgramming.DemoMower.Models.Belbevex;
using Robotics.ConsumerProgramming.DemoMower.Models.NotSupported;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;
using Xunit;

namespace Robotics.Tests;

/// <summary>
/// Runs alone: the firmware check and update set the process's working directory to the bundle.
/// </summary>
[CollectionDefinition("App flow", DisableParallelization = true)]
public class AppFlowCollection;

/// <summary>
/// The pages a user walks, with the app's own service registration, the demo mower and the
/// backend stand-in.
/// </summary>
[Collection("App flow")]
public class AppFlowTests : IClassFixture<BackendStandIn>, IDisposable
{
    /// <summary>
    /// Holds the service collection that AddServices fills; rendered pages and the services they
    /// resolve come from it, and disposing it ends them.
    /// </summary>
    private readonly BunitContext _context = new();
    /// <summary>
    /// Every demo mower made by ConnectDemoMowerAsync, kept so Dispose can release them after the
    /// context.
    /// </summary>
    private readonly List<IDisposable> _mowers = new();
    /// <summary>
    /// A fresh temporary folder per test instance, which serves as the mower's file system in the
    /// update test and is deleted recursively in Dispose.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("appflow").FullName;

    public AppFlowTests(BackendStandIn backend)
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["BackendUrl"] = backend.Url }).Build();
        // Configuration holds only BackendUrl, so any other setting the app reads falls back to
        // its own default.
        Robotics.ConsumerProgramming.Program.AddServices(_context.Services, configuration);
    }

    public void Dispose()
    {
        _context.Dispose();
        _mowers.ForEach(m => m.Dispose());
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Connects the app to a demo mower as DemoMowerService does, and waits until the mower
    /// interface is set up.
    /// </summary>
    private async Task ConnectDemoMowerAsync(MowerModelBase model)
    {
        // Completed by the first Connected status message; later messages are ignored because
        // TrySetResult does nothing once it is set.
        var connected = new TaskCompletionSource();
        var recipient = new object();
        // Registered before the link is opened so that a Connected message sent during
        // OpenAlleZoAsync cannot be missed.
        WeakReferenceMessenger.Default.Register<object, AlleZoConnectionStatusMessage>(recipient, (_, m) =>
        {
            if (m.Status == AlleZoConnectionStatus.Connected) connected.TrySetResult();
        });
        var mower = new Robotics.DemoMower.DemoMower(model, null);
        _mowers.Add(mower);
        await mower.PreloadRalretraDefinitionsAsync();
        await _context.Services.GetRequiredService<AlleZoService>().OpenAlleZoAsync(mower.SerialIo);
        // After 30 seconds without Connected, WaitAsync throws TimeoutException and fails the
        // test.
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(30));
        // The default messenger outlives this test, so the recipient is removed to keep its
        // handler from firing in later tests.
        WeakReferenceMessenger.Default.UnregisterAll(recipient);
    }

    [Fact]
    public async Task HomePageListsTheModelsAndLeadsTheConnectedMowerOn()
    {
        var navigation = _context.Services.GetRequiredService<NavigationManager>();
        var home = _context.Render<HomePage>();
        // The model list is checked before any mower connects, and the connection alone is
        // expected to move the page on.
        home.WaitForAssertion(() => Assert.Contains("Belbevex P0.05", home.Markup), TimeSpan.FromSeconds(10));

        await ConnectDemoMowerAsync(new P005());

        home.WaitForAssertion(() => Assert.EndsWith("/connected", navigation.Uri), TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task ConnectedPageTellsAnUnsupportedMower()
    {
        // P16 comes from the NotSupported models, so the page should end on its unsupported state.
        await ConnectDemoMowerAsync(new P16());

        var page = _context.Render<MowerConnectedPage>();

        page.WaitForAssertion(() => Assert.Contains("Not supported", page.Markup), TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task SupportedMowerIsOfferedTheUpdateAndUpdated()
    {
        // The update writes its files to the mower's file system, a folder of this test.
        var model = new P005();
        // With the file system available at the test's folder, the update's files land there and
        // are deleted with it.
        model.FileSystem.Available = true;
        model.FileSystem.Path = _folder;
        await ConnectDemoMowerAsync(model);

        var page = _context.Render<MowerConnectedPage>();

        // The page passes through Collecting and then Searching; each wait only starts once the
        // earlier phase is gone, so the offer is asserted after both.
        page.WaitForAssertion(() => Assert.DoesNotContain("Collecting", page.Markup), TimeSpan.FromSeconds(30));
        page.WaitForAssertion(() => Assert.DoesNotContain("Searching", page.Markup), TimeSpan.FromSeconds(60));
        Assert.Contains("Update available!", page.Markup);

        page.FindAll("button").First(b => b.TextContent == "Update firmware").Click();

        page.WaitForAssertion(() => Assert.Contains("Successfully updated firmware", page.Markup), TimeSpan.FromSeconds(120));
        Assert.Contains("74.1", page.Markup);
    }

    [Fact]
    public async Task PinCodePageShowsTheSecurityCodeReadFromTheMower()
    {
        await ConnectDemoMowerAsync(new P005 { Pin = 4321 });
        var closed = false;

        // NavigateBackFromPageAction only sets a flag, so the button click can be checked without
        // navigation.
        var page = _context.Render<RetrievePinCodePage>(p => p
            .Add(x => x.SerialNumber, 777702904u).Add(x => x.NavigateBackFromPageAction, () => closed = true));

        page.WaitForAssertion(() => Assert.Equal("K7Q2M9X4B8T3", page.Find("h1.pin-code").TextContent), TimeSpan.FromSeconds(10));
        Assert.Contains("Serial number: 777702904", page.Markup);
        page.Find("button").Click();
        Assert.True(closed);
    }

    [Fact]
    public async Task LowBatteryOpensItsPageShowingTheLevel()
    {
        var model = new P005();
        model.Battery.BatteryLevel = 48;
        await ConnectDemoMowerAsync(model);
        var navigation = _context.Services.GetRequiredService<NavigationManager>();
        // The window starts on another route, so ending on /lowbattery shows that the battery
        // watch navigated.
        navigation.NavigateTo("/no-internet");
        // Routes is rendered so that the page shown follows NavigationManager.
        var window = _context.Render<Routes>();

        _context.Services.GetRequiredService<BatteryWatchService>().Start();

        window.WaitForAssertion(() => Assert.Contains("Low battery", window.Markup), TimeSpan.FromSeconds(10));
        Assert.EndsWith("/lowbattery", navigation.Uri);
        Assert.Contains("Battery level: 48%", window.Markup);
        // A message sent straight to the messenger updates the open page's level without a second
        // navigation.
        WeakReferenceMessenger.Default.Send(new LowBatteryMessage(46));
        window.WaitForAssertion(() => Assert.Contains("Battery level: 46%", window.Markup));
    }

    [Fact]
    public async Task BatteryWatchStartedBeforeTheMowerIsSetUpStillReportsLowBattery()
    {
        // Registered and started before the mower connects, so the watch must pick up the level
        // once the mower interface is set up later.
        var low = new TaskCompletionSource<byte>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<object, LowBatteryMessage>(recipient, (_, m) => low.TrySetResult(m.BatteryLevel));
        _context.Services.GetRequiredService<BatteryWatchService>().Start();
        var model = new P005();
        model.Battery.BatteryLevel = 48;

        await ConnectDemoMowerAsync(model);

        Assert.Equal(48, await low.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        WeakReferenceMessenger.Default.UnregisterAll(recipient);
    }

    [Fact]
    public async Task KeepAliveReachesTheConnectedMower()
    {
        await ConnectDemoMowerAsync(new P005());
        var answered = new TaskCompletionSource<ResponseResult>();
        // Cast to the concrete AlleZo for its AnyResponseReceived event; responses are matched by
        // the request's text.
        var alleZo = (AlleZo)_context.Services.GetRequiredService<AlleZoService>().GetAlleZo();
        alleZo.AnyResponseReceived += (_, r) =>
        {
            if (r.Element.RequestAsText() == "SystemPower.KeepAlive()") answered.TrySetResult(r.Element.ResponseResult);
        };

        _context.Services.GetRequiredService<KeepAliveService>().Start();

        Assert.Equal(ResponseResult.Ok, await answered.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
