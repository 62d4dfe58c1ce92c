using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using JalveLor.Bundle;
using JalveLor.Cpms;
using JalveLor.Exceptions;
using JalveLor.RalretraParser;
using JalveLor.RalretraParser.RalretraAttributeCompilation;
using JalveLor.Robotics.Cloud;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.BundleSelector;
using JalveLor.Robotics.Cloud.LogWeb;
using JalveLor.Robotics.Models.PublicMessage;
using JalveLor.Robotics.Cloud.RollOutManagement;
using JalveLor.Robotics.RollOutManagement;
using JalveLor.Robotics.UI.ViewModels.OperationsViewModels;
using Xunit;

namespace Robotics.Tests;

public class CloudTests
{
    /// <summary>
    /// The profile expires validFor from now, so a negative span gives one that has already
    /// expired. It holds the single role "autocheck" at the given level, and its token "token" is
    /// the value the bundle test expects in the request header.
    /// </summary>
    private static UserProfile Profile(TimeSpan validFor, RoleAccessLevel level) =>
        new("token", "api", "xapi", DateTime.UtcNow + validFor, new Dictionary<string, RoleAccessLevel> { ["autocheck"] = level });

    [Fact]
    public void AccessCheckRefusesNullExpiredAndTooLowAndLetsSufficientThrough()
    {
        // Four refusals: a null profile, an expired one even at Admin, Read where Write is needed,
        // and a role the profile lacks ("production" while it only holds "autocheck").
        Assert.Throws<JalveLorUserProfileException>(() => UserProfile.AssertAccessAndThrow(null, "autocheck", RoleAccessLevel.Read));
        Assert.Throws<JalveLorUserProfileException>(() =>
            UserProfile.AssertAccessAndThrow(Profile(TimeSpan.FromMinutes(-1), RoleAccessLevel.Admin), "autocheck", RoleAccessLevel.Read));
        Assert.Throws<JalveLorUserProfileException>(() =>
            UserProfile.AssertAccessAndThrow(Profile(TimeSpan.FromHours(1), RoleAccessLevel.Read), "autocheck", RoleAccessLevel.Write));
        Assert.Throws<JalveLorUserProfileException>(() =>
            UserProfile.AssertAccessAndThrow(Profile(TimeSpan.FromHours(1), RoleAccessLevel.Admin), "production", RoleAccessLevel.Read));

        // Write meets Write. The pass condition here is that no exception is thrown, since this
        // call has no assert.
        UserProfile.AssertAccessAndThrow(Profile(TimeSpan.FromHours(1), RoleAccessLevel.Write), "autocheck", RoleAccessLevel.Write);
        Assert.True(UserProfile.IsNullOrExpired(Profile(TimeSpan.FromMinutes(-1), RoleAccessLevel.Admin)));
    }

    /// <summary>
    /// Answers every request with 200 and the fixed body. It keeps the last request so the test can
    /// check the headers that were sent.
    /// </summary>
    private class AnswerHandler(string body) : HttpMessageHandler
    {
        public HttpRequestMessage? Request;
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body) });
        }
    }

    [Fact]
    public async Task BundleSelectionAnswerIsReadIntoTheMatchKinds()
    {
        // One entry per matchType, and each one is expected to come out as its own match class.
        // The test expects the numeric state 2 to be read as BundleState.Released.
        var handler = new AnswerHandler("""
            [ { "matchType": "SerialNumber", "groupName": "testers", "selectionType": "Branch",
                "bundle": { "id": "b1", "state": 2, "metadata": { "branch": "main" } } },
              { "matchType": "BaseBranch", "branchName": "release", "bundle": { "id": "b2" } },
              { "matchType": "Fallback", "bundle": { "id": "b3" } } ]
            """);
        // The base URL is never contacted, because the handler answers every request itself.
        var service = new BundleSelectorService(new HttpClient(handler), "http://selector.test");

        var matches = (await service.GetMatchingClassicFirmwareBundlesForDeviceAsync(123, BundleState.Released, BundleState.Released,
            EnvironmentType.Production, Profile(TimeSpan.FromHours(1), RoleAccessLevel.Read), CancellationToken.None, throwException: true))!.ToList();

        var serial = Assert.IsType<SerialNumberBundleMatch>(matches[0]);
        Assert.Equal(("testers", BundleMatchSelectionType.Branch, "b1", BundleState.Released),
            (serial.GroupName, serial.SelectionType, serial.Bundle.Id, serial.Bundle.State));
        Assert.Equal("release", Assert.IsType<BaseBranchBundleMatch>(matches[1]).BranchName);
        Assert.Equal("b3", Assert.IsType<FallbackBundleMatch>(matches[2]).Bundle.Id);
        // The profile's token must travel as a "token" request header.
        Assert.Equal("token", handler.Request!.Headers.GetValues("token").Single());
    }

    [Fact]
    public void DurationEditReachesTheArgument()
    {
        // The view model writes straight into this argument, so the argument is where the result
        // is read back.
        var argument = new RalretraArgument { Name = "timeout", Type = new RalretraTypeElement { SimpleType = RalretraSimpleType.UInt32 }, Value = 0u };
        var parameter = new CompiledAttributeCommand.SimpleTypeParameter { Name = "timeout", Type = RalretraSimpleType.UInt32 };
        // With the "tDuration" format the factory is expected to build a duration view model; if
        // it builds anything else, the cast throws.
        var viewModel = (OperationDurationParameterViewModel)GlobalOperationSettings.OperationFactory.CreateParameterViewModel(
            RalretraSimpleType.UInt32, parameter, "", "", "Timeout", argument, "tDuration");

        viewModel.Hours = 1;
        viewModel.Minutes = 2;

        // 1 hour and 2 minutes is 3600 + 120 = 3720 seconds, stored as a uint.
        Assert.Equal(3720u, argument.ValueAsUInt32);
        Assert.True(viewModel.Edited);
    }

    // A bool entered as text that is no bool is reported as no value when set, not thrown.
    [Fact]
    public async Task SettingABoolThatIsNoBoolReportsNoValue()
    {
        var setElement = new RalretraElement { Family = "Timer", Command = "SetEnabled" };
        setElement.InParameters["enabled"] = new RalretraArgument { Name = "enabled", Type = new RalretraTypeElement { SimpleType = RalretraSimpleType.Bool } };
        var attribute = new CompiledAttribute { Name = "Enabled", Parameters = [new CompiledAttributeCommand.SimpleTypeParameter { Name = "enabled", Type = RalretraSimpleType.Bool }] };
        // Only the set element is given. The callback does nothing, so the result comes from the
        // view model alone.
        var viewModel = new OperationAttributeViewModel(attribute, null, setElement, null, null, _ => Task.CompletedTask, CancellationToken.None);
        // The value is changed after the view model is built, and "maybe" cannot be read as a
        // bool.
        setElement.InParameters["enabled"].Value = "maybe";

        await viewModel.SetParametersAsync();

        // The failure is reported through ExecutionSuccess and ExecutionMessage rather than
        // thrown.
        Assert.Equal((false, "Failed to set, Error: No value"), (viewModel.ExecutionSuccess, viewModel.ExecutionMessage));
    }

    [Fact]
    public void CleanUpKeepsAFolderThatWasLoadedInPlace()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // The index names one test, so exactly one test is expected to load.
        File.WriteAllText(Path.Combine(folder, "index.json"), """{ "name": "local", "sequence": [ { "file": "update.py" } ] }""");
        var bundle = new RalretraBundle(null!);

        Assert.Single(bundle.LoadTestsFromFolder(folder));
        // CleanUp must leave alone a folder that was loaded in place; the test deletes the folder
        // itself afterwards.
        bundle.CleanUp();

        Assert.True(File.Exists(Path.Combine(folder, "index.json")));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void CatalogDoesNotTakeOverAnotherCatalogsSavedFolder()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "firmware"));
        // A catalog with version 7 is saved under the "firmware" subfolder.
        File.WriteAllText(Path.Combine(folder, "firmware", "_catalog.json"), """{ "version": 7, "languages": ["en"], "resources": [] }""");

        // Loading the "media" catalog from the same folder must not pick up the firmware file, so
        // its version stays 0.
        var catalog = Catalog.LoadCatalog(folder, "media", "en", null, null, null!);

        Assert.Equal(0, catalog.Version);
    }

    [Fact]
    public async Task DownloadReplacesALeftoverPartialFile()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var destination = Path.Combine(folder, "manual.pdf");
        // The leftover partial file is longer than the new content. If it were appended to or only
        // partly overwritten, the result would not read "fresh".
        File.WriteAllText(destination + ".download", "stale bytes of an earlier, longer attempt");
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Serves exactly one request with the body "fresh" and then closes the response.
        var serve = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            await context.Response.OutputStream.WriteAsync("fresh"u8.ToArray());
            context.Response.Close();
        });

        Assert.True(await DownloadFileService.Download(Profile(TimeSpan.FromHours(1), RoleAccessLevel.Read),
            $"http://127.0.0.1:{port}/manual.pdf", "autocheck", destination, (_, _, _) => { }, CancellationToken.None));
        // Awaiting the server task surfaces any exception it threw.
        await serve;

        Assert.Equal("fresh", File.ReadAllText(destination));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void DocumentUpdateTimeWithFractionalMillisecondsIsRead()
    {
        // "updated" is epoch milliseconds with a fraction. 1000.5 ms is 1 s plus 0.5 ms, and 0.5
        // ms is 5000 ticks of 100 ns each.
        var document = JsonConvert.DeserializeObject<DocumentModel>("""{ "updated": 1000.5 }""");

        Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc).AddTicks(5000), document!.Updated);
    }

    // A failed log list request, and one whose body holds no files, give no list instead of a
    // null reference exception.
    [Fact]
    public async Task LogFileListThatFailsOrHoldsNoFilesGivesNoList()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        using var server = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        server.Start();
        // Answers are given in request order: a 500 with an empty body first, then a 200 with
        // "{}". This matches the order of the two calls below.
        var answers = new Queue<(int, string)>([(500, ""), (200, "{}")]);
        _ = Task.Run(async () =>
        {
            while (answers.TryDequeue(out var answer))
            {
                var context = await server.GetContextAsync();
                context.Response.StatusCode = answer.Item1;
                await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(answer.Item2));
                context.Response.Close();
            }
        });
        // Both service URLs point at the same loopback server.
        LogStorageManager.Initialize($"http://127.0.0.1:{port}", $"http://127.0.0.1:{port}");
        var user = Profile(TimeSpan.FromHours(1), RoleAccessLevel.Read);

        // The 500 answer must give null.
        Assert.Null(await LogStorageManager.GetFilesForUserAsync("user", user, DateTime.MinValue, DateTime.UtcNow, CancellationToken.None));
        // The "{}" answer holds no file list, and it must also give null.
        Assert.Null(await LogStorageManager.GetPinnedFilesForUserAsync("user", user, CancellationToken.None));
    }

    // An error message whose description is no list of board entries keeps the description as text.
    [Fact]
    public void BoardsMissingMessageWithAnUnreadableDescriptionKeepsItsText()
    {
        // The "[E1]" prefix is expected to be stripped from the message text. "main board" is no
        // list of board entries, so it stays a string description.
        var message = PublicMessage.Parse("[E1] Boards missing", "main board", false);

        Assert.Equal(("Boards missing", "main board"), (message.Message, Assert.IsType<PublicMessageStringDescription>(message).Description));
    }

    // A generated state key is described by its real size.
    [Fact]
    public void EncryptedStateKeyNamesItsSize()
    {
        using var rsa = RSA.Create(2048);
        // A self-signed certificate around a fresh 2048-bit key, exported as PEM so that
        // LoadPublicKey can read it from a file.
        using var certificate = new CertificateRequest("CN=state", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now, DateTimeOffset.Now.AddDays(1));
        var path = Path.GetTempFileName();
        File.WriteAllText(path, certificate.ExportCertificatePem());
        var encryption = new StateEncryption();
        encryption.LoadPublicKey(path, "key");
        var state = new Dictionary<string, string>();

        // A size of 256 bits must give a 32-byte key, and the state must record the spec "AES256"
        // under "secret:spec".
        var key = encryption.CreateEncryptedKey("secret", "key", 256, state);

        Assert.Equal((32, "AES256"), (key.Value.Length, state["secret:spec"]));
        File.Delete(path);
    }
}
