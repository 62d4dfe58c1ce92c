/*
 * Starts a backend process on a loopback port for the tests, then renders the consumer app's pages
 * with bUnit against it. BackendStandIn binds a listener to port 0 to get a port, launches
 * ConsumerBackend.dll on that URL, and polls until a product image answers. AppTests registers the
 * app's services in the bUnit container and points every URL-taking service at that Url. The tests
 * cover catalog lookups, step navigation on the instructions page, the message sent on the final
 * disconnect step, and the layout's reaction to connection status messages. Messages go through
 * the process-wide WeakReferenceMessenger.Default, so a test unregisters what it registers.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Bunit;
using CommunityToolkit.Mvvm.Messaging;
using JalveLor.AlleZo;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Robotics.ConsumerProgramming.Components.Layout;
using Robotics.ConsumerProgramming.Components.Pages;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Managers.Windows;
using Robotics.ConsumerProgramming.Messages;
using Robotics.ConsumerProgramming.Models;
using Xunit;

namespace Robotics.Tests;

/// <summary>
/// Runs the consumer backend stand-in on a free loopback port for the app's tests.
/// </summary>
public sealed class BackendStandIn : IDisposable
{
    private readonly Process _process;

    public BackendStandIn()
    {
        // Port 0 makes the OS pick a free port. The listener is stopped again so the backend can
        // bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        _process = Process.Start(new ProcessStartInfo("dotnet", $"ConsumerBackend.dll --urls {Url}")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true
        })!;
        // Standard output is redirected, so it has to be drained. An empty handler plus
        // BeginOutputReadLine keeps the child from blocking on a full pipe.
        _process.OutputDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        using var client = new HttpClient();
        // There are up to 100 attempts 200 ms apart, so the backend has roughly 20 seconds plus
        // request time before the TimeoutException.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                // A constructor cannot await, so the call blocks on Result. A refused connection
                // and a non-success status both throw and count as not ready yet.
                client.GetAsync(Url + "/productimage/29").Result.EnsureSuccessStatusCode();
                return;
            }
            catch (Exception) { Thread.Sleep(200); }
        }
        throw new TimeoutException("The backend stand-in did not start");
    }

    public string Url { get; }

    public void Dispose()
    {
        // The backend is killed, not stopped gracefully, and then its Process handle is released.
        _process.Kill();
        _process.Dispose();
    }
}

/// <summary>
/// The consumer app's pages rendered with its own services against the backend stand-in.
/// </summary>
public class AppTests : IClassFixture<BackendStandIn>, IDisposable
{
    /// <summary>
    /// xUnit builds a new AppTests per test, so each test gets a fresh bUnit context and fresh
    /// scoped and singleton services, disposed in Dispose.
    /// </summary>
    private readonly BunitContext _context = new();
    private readonly BackendStandIn _backend;

    public AppTests(BackendStandIn backend)
    {
        _backend = backend;
        _context.Services.AddSingleton<ISettings, SettingsWindows>();
        _context.Services.AddSingleton<HttpClient>();
        // CatalogService and MediaService need the backend URL as a plain string, so they are
        // built by factories instead of being resolved by type alone.
        _context.Services.AddSingleton(sp => new CatalogService(sp.GetRequiredService<HttpClient>(), backend.Url));
        _context.Services.AddSingleton(sp => new MediaService(sp.GetRequiredService<HttpClient>(),
            sp.GetRequiredService<ISettings>(), sp.GetRequiredService<CatalogService>(), backend.Url));
        _context.Services.AddScoped<NavigationService>();
        _context.Services.AddScoped<IApplicationUpdateManager, WindowsUpdateManger>();
        // This PingService instance is created at registration and shared by everything that
        // resolves it.
        _context.Services.AddSingleton(new PingService(backend.Url));
        _context.Services.AddScoped<InternetAccessService>();
    }

    public void Dispose() => _context.Dispose();

    [Fact]
    public async Task CatalogTellsTheDemoModelsApart()
    {
        var catalog = _context.Services.GetRequiredService<CatalogService>();

        // The catalog must load from the backend first; the lookups below read what was loaded.
        Assert.True(await catalog.LoadCatalogAsync(CancellationToken.None));
        Assert.True(catalog.IsDeviceSupported(29, 4));
        Assert.False(catalog.IsDeviceSupported(28, 1));
        // For type 29, variant 4, the media index is expected to be 29, the same folder the
        // instructions tests use.
        Assert.Equal(29, catalog.GetMediaIndex(29, 4));
        Assert.Equal("P0.05", catalog.GetModelName(29, 4));
    }

    [Fact]
    public void DisconnectInstructionsShowTheModelsMediaStepByStep()
    {
        var navigation = _context.Services.GetRequiredService<NavigationManager>();
        // Navigating first puts the modelname query into the current URI, which the page shows.
        // Its route values are also passed directly as parameters.
        navigation.NavigateTo("/instructions/Disconnect/29/1?modelname=P0.05");
        var page = _context.Render<InstructionsPage>(p => p
            .Add(x => x.InstructionType, "Disconnect").Add(x => x.MediaIndex, 29).Add(x => x.Step, 1));

        // The page loads its content asynchronously, so the markup is polled for up to 10 seconds.
        page.WaitForAssertion(() => Assert.Contains("Step 1 of 2", page.Markup), TimeSpan.FromSeconds(10));
        Assert.Contains("Disconnect your mower P0.05", page.Markup);
        Assert.EndsWith("/media/29/Disconnect_1.svg", page.Find("img").GetAttribute("src"));
        // The last button advances the step. The new URI keeps the query and only the step changes
        // from 1 to 2.
        page.Find("button:last-child").Click();
        Assert.EndsWith("/instructions/Disconnect/29/2?modelname=P0.05", navigation.Uri);
    }

    [Fact]
    public void LastDisconnectStepLetsTheMowerGo()
    {
        var recipient = new object();
        var released = false;
        // The handler only sets a flag. The local recipient stays referenced until UnregisterAll,
        // so the weak registration lives through the test.
        WeakReferenceMessenger.Default.Register<object, ReadyToDisconnectDeviceMessage>(recipient, (_, _) => released = true);
        var page = _context.Render<InstructionsPage>(p => p
            .Add(x => x.InstructionType, "Disconnect").Add(x => x.MediaIndex, 29).Add(x => x.Step, 2));

        page.WaitForAssertion(() => Assert.Contains("Step 2 of 2", page.Markup), TimeSpan.FromSeconds(10));
        page.Find("button:last-child").Click();

        Assert.True(released);
        Assert.Contains("You can now disconnect your mower", page.Markup);
        // Removes this handler from the shared messenger so messages sent by later tests do not
        // reach it.
        WeakReferenceMessenger.Default.UnregisterAll(recipient);
    }

    [Fact]
    public void StatusBarShowsTheConnectionState()
    {
        var layout = _context.Render<MainLayout>();
        // Before any status message arrives, the status bar shows the disconnected text.
        Assert.Contains("Not Connected", layout.Markup);

        WeakReferenceMessenger.Default.Send(new AlleZoConnectionStatusMessage(AlleZoConnectionStatus.Pending));
        layout.WaitForAssertion(() => Assert.Contains("Connection Pending", layout.Markup));
        WeakReferenceMessenger.Default.Send(new AlleZoConnectionStatusMessage(AlleZoConnectionStatus.Connected));
        // The leading '>' anchors the match to the start of an element's text; "Not Connected"
        // alone would otherwise also contain "Connected".
        layout.WaitForAssertion(() => Assert.Contains(">Connected", layout.Markup));
    }
}
