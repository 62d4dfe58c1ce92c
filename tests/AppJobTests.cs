/*
 * Exercises app services that need neither backend nor mower: serial discovery over a port
 * enumerator that finds no ports and counts its scans, internet access judged through a ping host,
 * and the Windows update check with its page. Services come from the app's AddServices with
 * PingHost set to loopback, and the counting enumerator is registered afterwards so that it is the
 * one resolved. Sharing the App flow collection keeps these tests from running alongside
 * AppFlowTests. WaitUntilAsync polls a condition rather than awaiting an event.
 */
using System.Reflection;
using Bunit;
using JalveLor.AlleZo;
using JalveLor.Interfaces;
using JalveLor.SerialComWrapper;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Networking;
using Robotics.ConsumerProgramming.Components.Windows;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Managers.Windows;
using Xunit;

namespace Robotics.Tests;

/// <summary>
/// The app's jobs that need no backend: serial discovery, internet access and the update check,
/// with the app's own service registration.
/// </summary>
[Collection("App flow")]
public class AppJobTests : IDisposable
{
    private readonly BunitContext _context = new();
    private readonly CountingComPortEnumerator _ports = new();

    public AppJobTests()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["PingHost"] = "http://127.0.0.1" }).Build();
        Robotics.ConsumerProgramming.Program.AddServices(_context.Services, configuration);
        // Microsoft's container resolves the last registration for a single service, so this
        // enumerator replaces the app's.
        _context.Services.AddSingleton<IComPortEnumerator>(_ports);
    }

    public void Dispose() => _context.Dispose();

    [Fact]
    public async Task SerialDiscoveryWithoutPortsKeepsSearchingNotConnectedUntilTheAppCloses()
    {
        var alleZoService = _context.Services.GetRequiredService<AlleZoService>();
        using (var connection = _context.Services.GetRequiredService<MowerConnectionService>())
        {
            // The connection service is disposed right after starting the search, yet the scans
            // counted below keep coming from the discovery it started.
            await connection.SearchForMowerAsync();
        }

        // Two or more scans show that discovery repeats instead of giving up after an empty first
        // one.
        await WaitUntilAsync(() => _ports.Calls >= 2);
        Assert.Equal(AlleZoConnectionStatus.NotConnected, alleZoService.ConnectionStatus);
        alleZoService.Dispose();
        var calls = _ports.Calls;
        await Task.Delay(1200);
        // After disposal at most one more scan may land, one already under way, within the
        // 1.2-second wait.
        Assert.InRange(_ports.Calls, calls, calls + 1);
    }

    [Fact]
    public async Task InternetCountsOnlyWhenThePingHostAnswers()
    {
        var navigation = _context.Services.GetRequiredService<NavigationService>();
        using var reachable = new InternetAccessService(navigation, new PingService("http://127.0.0.1"));
        // Names under the .invalid top-level domain never resolve, so this ping cannot succeed.
        using var unreachable = new InternetAccessService(navigation, new PingService("http://host.invalid"));

        // Loopback answers, but the result also rests on the machine's reported network access, so
        // the expected value follows Connectivity.
        Assert.Equal(Connectivity.NetworkAccess == NetworkAccess.Internet, await reachable.HasInternetConnection());
        Assert.False(await unreachable.HasInternetConnection());
    }

    [Fact]
    public async Task LostInternetLeadsToTheNoInternetPage()
    {
        var navigation = _context.Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo("/connected");
        using var service = new InternetAccessService(_context.Services.GetRequiredService<NavigationService>(),
            new PingService("http://host.invalid"));

        // The change the operating system would report when the network goes away.
        typeof(InternetAccessService).GetMethod("OnConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(service, [null, new ConnectivityChangedEventArgs(NetworkAccess.None, [])]);

        await WaitUntilAsync(() => navigation.Uri.EndsWith("/no-internet"));
    }

    [Fact]
    public async Task UpdateCheckFindsNoUpdateAndInstallDoesNothingWithoutOne()
    {
        var navigation = _context.Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo("/windows-update-available");
        var updateManager = _context.Services.GetRequiredService<IApplicationUpdateManager>();
        var page = _context.Render<WindowsUpdateApplicationPage>();

        Assert.IsType<WindowsUpdateManger>(updateManager);
        // With no update found, clicking the page's button is expected to leave the current route
        // unchanged.
        Assert.False(await updateManager.CheckForUpdate());
        page.Find("button").Click();

        Assert.EndsWith("/windows-update-available", navigation.Uri);
    }

    private static async Task WaitUntilAsync(Func<bool> condition)
    {
        // Polls up to 100 times at 50 ms, about five seconds, then checks once more so a timeout
        // fails with an assertion.
        for (var i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>
    /// No serial ports, as on a machine without a mower plugged in; counts the discovery's scans.
    /// </summary>
    private sealed class CountingComPortEnumerator : IComPortEnumerator
    {
        private readonly NoComPortEnumerator _none = new();
        /// <summary>
        /// A public field rather than a property, because Interlocked.Increment needs a reference
        /// to it.
        /// </summary>
        public int Calls;

        public List<string> GetAvailableComPorts(string alwaysIncludeId = "")
        {
            // Discovery may scan on threads other than the test's, so the count is raised
            // atomically.
            Interlocked.Increment(ref Calls);
            return _none.GetAvailableComPorts(alwaysIncludeId);
        }

        public Dictionary<string, string> GetDetailedComPorts(string alwaysIncludeId = "") => _none.GetDetailedComPorts(alwaysIncludeId);
        public bool IsComPortPresent(string portName) => _none.IsComPortPresent(portName);
    }
}
