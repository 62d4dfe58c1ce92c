using JalveLor.AlleZo;
using JalveLor.Interfaces;
using JalveLor.Protocols.Creators;
using JalveLor.RalretraParser;
using JalveLor.RalretraScripting;
using JalveLor.RalretraSync;
using JalveLor.TestSuite;
using JalveLor.Zip;
using Microsoft.AspNetCore.Mvc.Testing;
using Robotics.ConsumerProgramming.DemoMower.Models.Belbevex;
using Xunit;

namespace Robotics.Tests;

/// <summary>
/// The P005 firmware bundle, as the consumer backend stand-in serves it on loopback, checked and
/// run against the demo mower P005.
/// </summary>
public sealed class BackendFlowTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("backendflow").FullName;
    private readonly WebApplicationFactory<Program> _backend;
    private DemoMower.DemoMower? _mower;
    private AlleZo? _alleZo;

    public BackendFlowTests()
    {
        _backend = new WebApplicationFactory<Program>();
        _backend.UseKestrel(0);
        _backend.StartServer();
    }

    public void Dispose()
    {
        _alleZo?.Dispose();
        _mower?.Dispose();
        _backend.Dispose();
        Directory.Delete(_folder, true);
    }

    private async Task<string> DownloadBundleAsync(int deviceType, int deviceVariant)
    {
        using var client = _backend.CreateClient();
        client.DefaultRequestHeaders.Add("x-client-secret", "YOUR_CLIENT_SECRET");
        var bytes = await client.GetByteArrayAsync($"/bundles?serialNumber=777702904&deviceType={deviceType}&deviceVariant={deviceVariant}");
        var path = Path.Combine(_folder, $"{deviceType}.{deviceVariant}.zip");
        await File.WriteAllBytesAsync(path, bytes);
        return path;
    }

    // Mower and connection keep their RALRETRA definitions in this test's own cache folder, away
    // from the shared one other tests write at the same time.
    private Parser NewParser() => new(new RalretraModelFileCache(Path.Combine(_folder, "definitions")));

    private async Task<AlleZo> OpenAsync(ISerialIO serialIo)
    {
        var alleZo = new AlleZo(null, null, null, null, null, NewParser());
        alleZo.Init(serialIo, null);
        Assert.Equal(AlleZoConnectionStatus.Connected, await alleZo.OpenAsync(new SeltedorCreator()));
        return alleZo;
    }

    private async Task<AlleZo> ConnectP005Async(bool fileSystem)
    {
        var model = new P005();
        model.FileSystem.Available = fileSystem;
        model.FileSystem.Path = fileSystem ? Directory.CreateDirectory(Path.Combine(_folder, "mower")).FullName : null;
        _mower = await DemoMower.DemoMower.CreateAsync(model, NewParser());
        return _alleZo = await OpenAsync(_mower.SerialIo);
    }

    private CheckFirmwareResult CheckFirmware(AlleZo alleZo, string bundle) =>
        new CheckFirmwareByScript(alleZo, alleZo.LinkHost, null, null, null, _folder).RunBundle(bundle);

    private async Task<TestCaseResult> UpdateAsync(AlleZo alleZo, string bundle, IFirmwareUpdate progress)
    {
        // The suite runs the bundle's sequence with the working directory in the extracted bundle.
        var suite = new TestSuite(new ZipBundle(), null, alleZo, new TestCaseStatisticsCollector(), null, null, _folder);
        suite.InitScriptHandler(new PythonScriptHandler(), alleZo, null, null, progress, new DefaultRalretraUtils(), null, null, null, null, alleZo.LinkHost);
        suite.Load(bundle);
        await suite.Execute(false, null, CancellationToken.None);
        suite.Close();
        return suite.LatestTestResult;
    }

    private static async Task<string> SoftwareVersionAsync(AlleZo alleZo) =>
        (await alleZo.SendAsync("System.GetSwPackageVersionString()", CancellationToken.None, 2000)).OutParameters["swPackageVersion"].ValueAsString;

    [Fact]
    public async Task BundleUpdatesTheDemoMowerToTheVersionItsCheckAsksFor()
    {
        var bundle = await DownloadBundleAsync(29, 4);
        var alleZo = await ConnectP005Async(true);

        var before = CheckFirmware(alleZo, bundle);
        Assert.Equal((false, true), (before.Failed, before.FirmwareNeedUpdate));
        Assert.Equal(["Main"], before.OutdatedBoards);

        var progress = new FirmwareProgress();
        var result = await UpdateAsync(alleZo, bundle, progress);
        Assert.True(result.Pass, result.FailMessage);
        Assert.Equal(("Main-App", 100, true, null), (progress.Step, progress.Percent, progress.Completed, progress.Failure));

        // The update restarted the mower and reconnected; it answers the new software.
        Assert.Equal("40.12_Main-App-P005_74.1", await SoftwareVersionAsync(alleZo));
        var after = CheckFirmware(alleZo, bundle);
        Assert.Equal((false, false), (after.Failed, after.FirmwareNeedUpdate));
    }

    [Fact]
    public async Task UpdateFailsWithoutTheMowersFileSystemAndLeavesItsSoftware()
    {
        var bundle = await DownloadBundleAsync(29, 4);
        var alleZo = await ConnectP005Async(false);

        var progress = new FirmwareProgress();
        var result = await UpdateAsync(alleZo, bundle, progress);

        Assert.True(result.Failed);
        Assert.Equal(("FileSystem.GetMaxPayloadSize: Error", false), (progress.Failure, progress.Completed));
        Assert.Equal("40.12_Main-App-P005_73.2", await SoftwareVersionAsync(alleZo));
    }

    /// <summary>
    /// Records the progress the update script reports.
    /// </summary>
    private sealed class FirmwareProgress : IFirmwareUpdate
    {
        public string? Step { get; private set; }
        public int Percent { get; private set; }
        public bool Completed { get; private set; }
        public string? Failure { get; private set; }

        public bool SoftwareUpdate(string fileName, SoftwareType softwareType) => false;
        public bool SkipSoftwareUpdate(string reason, SoftwareType softwareType) => false;
        void IFirmwareUpdate.SoftwareUpdateCompleted() => Completed = true;
        public void SoftwareUpdateFailed(string message) => Failure = message;
        public void SoftwareUpdateMessage(string message) { }
        public void SoftwareUpdateProgress(int progress) => Percent = progress;
        public void SoftwareUpdateSkipped(SoftwareType softwareType, string message) { }
        public void SoftwareUpdateWillBegin(SoftwareType softwareType, string fileName, uint size) => Step = fileName;
        public void SoftwareUpdateWillBeginEx(string softwareType, string fileName, uint size) => Step = fileName;
    }
}
