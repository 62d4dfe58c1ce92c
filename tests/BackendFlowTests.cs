/*
 * Drives the app's services end to end: a demo mower connected over its serial IO through
 * AlleZoService, plus the catalog, bundle, statistics and firmware services against the loopback
 * backend. Each test instance gets its own temporary folder as the firmware directory through
 * TestSettings, deleted recursively on Dispose. The mower tests call ConnectAsync first, which
 * waits for the Connected status message before reading mower info. The flows cover the support
 * check, bundle download, the firmware check before and after an update, TestSuiteService running
 * the update and posting a result, and three failure paths: a missing file system, an unsupported
 * model and an unopenable bundle.
 */
using CommunityToolkit.Mvvm.Messaging;
using JalveLor.AlleZo;
using JalveLor.SerialComWrapper;
using Robotics.ConsumerProgramming.DemoMower.Models.Belbevex;
using Robotics.ConsumerProgramming.DemoMower.Models.NotSupported;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;
using Robotics.ConsumerProgramming.Models;
using Robotics.DemoMower.Models;
using Xunit;

namespace Robotics.Tests;

/// <summary>
/// Runs alone: the app's connection messages go through the process-wide messenger, and the update's
/// timed commands should not compete with other tests.
/// </summary>
[CollectionDefinition(nameof(BackendFlowTests), DisableParallelization = true)]
public class BackendFlowCollection;

/// <summary>
/// The app's services against the consumer backend stand-in on loopback and a demo mower: support,
/// bundle download, firmware check, update and the posted test result.
/// </summary>
[Collection(nameof(BackendFlowTests))]
public sealed class BackendFlowTests : IClassFixture<BackendStandIn>, IDisposable
{
    private readonly BackendStandIn _backend;
    /// <summary>
    /// A new uniquely named temporary directory per test instance keeps downloaded bundles apart
    /// between tests.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("backendflow").FullName;
    private readonly HttpClient _client = new();
    /// <summary>
    /// One TestSettings object serves both ISettings and IApplicationUpdateManager, which is why
    /// StatisticService receives it twice.
    /// </summary>
    private readonly TestSettings _settings;
    private readonly AlleZoService _alleZoService;
    private readonly CatalogService _catalogService;
    private readonly BundleService _bundleService;
    /// <summary>
    /// This is set only by ConnectAsync. Tests that never connect leave it null, hence the
    /// null-conditional dispose.
    /// </summary>
    private DemoMower.DemoMower? _mower;

    public BackendFlowTests(BackendStandIn backend)
    {
        _backend = backend;
        _settings = new TestSettings(_folder);
        _alleZoService = new AlleZoService(new NoComPortEnumerator(), _settings);
        _catalogService = new CatalogService(_client, backend.Url);
        _bundleService = new BundleService(_client, _settings, backend.Url);
    }

    public void Dispose()
    {
        _alleZoService.Dispose();
        _mower?.Dispose();
        _client.Dispose();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Connects the app to the demo mower as DemoMowerService does and reads the mower's info once
    /// the app has set up its mower interface.
    /// </summary>
    private async Task<MowerInfo> ConnectAsync(MowerModel model)
    {
        _mower = await DemoMower.DemoMower.CreateAsync(model);
        // The handler completes this task. It is registered before OpenAlleZoAsync so that a
        // Connected message sent during the open is not missed.
        var ready = new TaskCompletionSource();
        WeakReferenceMessenger.Default.Register<AlleZoConnectionStatusMessage>(this, (_, m) =>
        {
            // TrySetResult is used because more than one Connected message may arrive; SetResult
            // would throw on the second.
            if (m.Status == AlleZoConnectionStatus.Connected) ready.TrySetResult();
        });
        Assert.Equal(AlleZoConnectionStatus.Connected, await _alleZoService.OpenAlleZoAsync(_mower.SerialIo));
        // WaitAsync throws a TimeoutException if no Connected message arrives within 20 seconds.
        await ready.Task.WaitAsync(TimeSpan.FromSeconds(20));
        // Unregistering stops this instance from handling status messages sent by later tests on
        // the shared messenger.
        WeakReferenceMessenger.Default.Unregister<AlleZoConnectionStatusMessage>(this);
        // The null-forgiving result is not checked here; a null would only surface at the first
        // property access in the test.
        return (await _alleZoService.GetMowerInfoAsync())!;
    }

    // The stand-in runs from this folder and stores each posted test result in its results folder.
    private static string[] PostedTestResults()
    {
        var results = Path.Combine(AppContext.BaseDirectory, "results");
        // If the backend has not posted anything yet, the results folder may not exist, and this
        // gives an empty array instead of throwing.
        return Directory.Exists(results) ? Directory.GetFiles(results) : [];
    }

    [Fact]
    public async Task P005IsSupportedAndUpdatedToTheBundlesVersionWithItsResultPosted()
    {
        var mowerInfo = await ConnectAsync(new P005());
        Assert.Equal(["20.17", "20.21"], mowerInfo.BoardTypes);
        Assert.True(await _catalogService.LoadCatalogAsync(CancellationToken.None));
        Assert.True(_catalogService.IsDeviceSupported(mowerInfo.DeviceType, mowerInfo.DeviceVariant));

        var bundle = await _bundleService.DownloadLatestBundleAsync(mowerInfo, CancellationToken.None);
        Assert.NotNull(bundle);
        var checkFirmware = new CheckFirmwareService(_alleZoService, _bundleService, _settings);
        // Before the update, the bundle check is expected to succeed and to report that the
        // firmware needs updating.
        var before = checkFirmware.RunBundle(bundle);
        Assert.Equal((false, true), (before.Failed, before.FirmwareNeedUpdate));

        var statistics = new StatisticService(_client, _settings, _settings, _alleZoService, _backend.Url);
        using var firmwareUpdate = new FirmwareUpdateService(_alleZoService);
        var progress = new List<double>();
        // Each progress callback records the progress of the last entry in GetProgress, so the
        // final recorded value is the one checked below.
        firmwareUpdate.UpdateProgress = () => progress.Add(firmwareUpdate.GetProgress().Last().Progress);
        // The results folder is shared by the whole run, so existing files are snapshotted and
        // only files added by this update are examined.
        var postedBefore = PostedTestResults().ToHashSet();

        var result = await new TestSuiteService(_alleZoService, firmwareUpdate, statistics, _settings)
            .ExecuteAsync(bundle, CancellationToken.None);

        Assert.True(result.Pass, result.FailMessage);
        Assert.Equal(100, progress.Last());
        // After the update, the mower reports the package version ending in 74.1, the version that
        // also appears in the posted result's bundle name.
        Assert.Equal("40.12_Main-App-P005_74.1", await _alleZoService.GetSoftwarePackageVersion());
        // Running the same bundle check again must now report that no update is needed.
        var after = checkFirmware.RunBundle(bundle);
        Assert.Equal((false, false), (after.Failed, after.FirmwareNeedUpdate));
        var posted = PostedTestResults().Except(postedBefore).Select(File.ReadAllText).ToList();
        Assert.Contains(posted, r => r.Contains("Belbevex_P005_Main-App_74.1") && r.Contains("777702904"));
    }

    [Fact]
    public async Task UpdateFailsWithoutTheMowersFileSystemAndLeavesItsSoftware()
    {
        // Giving the model a new, empty FileSystem makes the update fail at its file system step,
        // as the asserted message shows.
        var mowerInfo = await ConnectAsync(new P005 { FileSystem = new() });
        var bundle = await _bundleService.DownloadLatestBundleAsync(mowerInfo, CancellationToken.None);
        var statistics = new StatisticService(_client, _settings, _settings, _alleZoService, _backend.Url);
        // A no-op progress callback is supplied because this test does not check progress.
        using var firmwareUpdate = new FirmwareUpdateService(_alleZoService) { UpdateProgress = () => { } };

        var result = await new TestSuiteService(_alleZoService, firmwareUpdate, statistics, _settings)
            .ExecuteAsync(bundle!, CancellationToken.None);

        Assert.True(result.Failed);
        Assert.Equal("FileSystem.GetMaxPayloadSize: Error", result.FailMessage);
        // The software package version stays at 73.2, so the failed update left the mower's
        // software as it was.
        Assert.Equal("40.12_Main-App-P005_73.2", await _alleZoService.GetSoftwarePackageVersion());
    }

    [Fact]
    public async Task P16IsNotSupportedAndHasNoBundle()
    {
        var mowerInfo = await ConnectAsync(new P16());
        Assert.True(await _catalogService.LoadCatalogAsync(CancellationToken.None));

        Assert.Equal((28, 1), (mowerInfo.DeviceType, mowerInfo.DeviceVariant));
        Assert.False(_catalogService.IsDeviceSupported(mowerInfo.DeviceType, mowerInfo.DeviceVariant));
        // For an unsupported device, the bundle download returns null rather than throwing.
        Assert.Null(await _bundleService.DownloadLatestBundleAsync(mowerInfo, CancellationToken.None));
    }

    [Fact]
    public async Task UpdateWithABundleThatCannotBeOpenedFailsInsteadOfThrowing()
    {
        var statistics = new StatisticService(_client, _settings, _settings, _alleZoService, _backend.Url);
        using var firmwareUpdate = new FirmwareUpdateService(_alleZoService) { UpdateProgress = () => { } };

        // This path in the test folder was never written, so the bundle cannot be opened.
        // ExecuteAsync must report Failed instead of throwing.
        var result = await new TestSuiteService(_alleZoService, firmwareUpdate, statistics, _settings)
            .ExecuteAsync(Path.Combine(_folder, "missing.zip"), CancellationToken.None);

        Assert.True(result.Failed);
    }

    [Fact]
    public async Task MowerInterfaceAcceptsACommandWithParametersAndCamelCaseOutValues()
    {
        await ConnectAsync(new P005());
        // The service hands out its interface, so it is cast to the concrete AlleZo to reach the
        // Parser the helper needs.
        var alleZo = (AlleZo)_alleZoService.GetAlleZo();
        var helper = new Robotics.ConsumerProgramming.Helpers.MowerInterfaceHelper(alleZo, alleZo.Parser, CancellationToken.None);

        Assert.True(helper.MowerInterfaceCanExecuteCommand("Authentication.EnterOperatorPin(pin: 1234)"));
        // The out value is named in camelCase (swPackageVersion), and the helper must accept that
        // form.
        Assert.True(helper.MowerInterfaceCanExecuteCommand("System.GetSwPackageVersionString()", null, ["swPackageVersion"]));
    }

    /// <summary>
    /// Keeps the downloaded bundles in the test's own folder.
    /// </summary>
    private sealed class TestSettings(string folder) : ISettings, IApplicationUpdateManager
    {
        public Platform GetPlatform() => Platform.Windows;
        public string GetFirmwareDirectoryPath() => folder;
        public string GetPythonLibDirectoryPath() => null!;
        public string GetDownloadDirectoryPath() => null!;
        public string GetInstallerUrl() => null!;
        public string GetUpdateFileUrl() => null!;
        public string GetApplicationVersion() => "1.0.0";
        /// <summary>
        /// No application update is ever offered, so these flows never start one.
        /// </summary>
        public Task<bool> CheckForUpdate() => Task.FromResult(false);
    }
}
