using System.Net;
using JalveLor.Bundle;
using JalveLor.Exceptions;
using JalveLor.RalretraParser;
using JalveLor.RalretraParser.RalretraAttributeCompilation;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.Cloud.BundleSelector;
using JalveLor.Robotics.Cloud.RollOutManagement;
using JalveLor.Robotics.RollOutManagement;
using JalveLor.Robotics.UI.ViewModels.OperationsViewModels;
using Xunit;

namespace Robotics.Tests;

public class CloudTests
{
    private static UserProfile Profile(TimeSpan validFor, RoleAccessLevel level) =>
        new("token", "api", "xapi", DateTime.UtcNow + validFor, new Dictionary<string, RoleAccessLevel> { ["autocheck"] = level });

    [Fact]
    public void AccessCheckRefusesNullExpiredAndTooLowAndLetsSufficientThrough()
    {
        Assert.Throws<JalveLorUserProfileException>(() => UserProfile.AssertAccessAndThrow(null, "autocheck", RoleAccessLevel.Read));
        Assert.Throws<JalveLorUserProfileException>(() =>
            UserProfile.AssertAccessAndThrow(Profile(TimeSpan.FromMinutes(-1), RoleAccessLevel.Admin), "autocheck", RoleAccessLevel.Read));
        Assert.Throws<JalveLorUserProfileException>(() =>
            UserProfile.AssertAccessAndThrow(Profile(TimeSpan.FromHours(1), RoleAccessLevel.Read), "autocheck", RoleAccessLevel.Write));
        Assert.Throws<JalveLorUserProfileException>(() =>
            UserProfile.AssertAccessAndThrow(Profile(TimeSpan.FromHours(1), RoleAccessLevel.Admin), "production", RoleAccessLevel.Read));

        UserProfile.AssertAccessAndThrow(Profile(TimeSpan.FromHours(1), RoleAccessLevel.Write), "autocheck", RoleAccessLevel.Write);
        Assert.True(UserProfile.IsNullOrExpired(Profile(TimeSpan.FromMinutes(-1), RoleAccessLevel.Admin)));
    }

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
        var handler = new AnswerHandler("""
            [ { "matchType": "SerialNumber", "groupName": "testers", "selectionType": "Branch",
                "bundle": { "id": "b1", "state": 2, "metadata": { "branch": "main" } } },
              { "matchType": "BaseBranch", "branchName": "release", "bundle": { "id": "b2" } },
              { "matchType": "Fallback", "bundle": { "id": "b3" } } ]
            """);
        var service = new BundleSelectorService(new HttpClient(handler), "http://selector.test");

        var matches = (await service.GetMatchingClassicFirmwareBundlesForDeviceAsync(123, BundleState.Released, BundleState.Released,
            EnvironmentType.Production, Profile(TimeSpan.FromHours(1), RoleAccessLevel.Read), CancellationToken.None, throwException: true))!.ToList();

        var serial = Assert.IsType<SerialNumberBundleMatch>(matches[0]);
        Assert.Equal(("testers", BundleMatchSelectionType.Branch, "b1", BundleState.Released),
            (serial.GroupName, serial.SelectionType, serial.Bundle.Id, serial.Bundle.State));
        Assert.Equal("release", Assert.IsType<BaseBranchBundleMatch>(matches[1]).BranchName);
        Assert.Equal("b3", Assert.IsType<FallbackBundleMatch>(matches[2]).Bundle.Id);
        Assert.Equal("token", handler.Request!.Headers.GetValues("token").Single());
    }

    [Fact]
    public void DurationEditReachesTheArgument()
    {
        var argument = new RalretraArgument { Name = "timeout", Type = new RalretraTypeElement { SimpleType = RalretraSimpleType.UInt32 }, Value = 0u };
        var parameter = new CompiledAttributeCommand.SimpleTypeParameter { Name = "timeout", Type = RalretraSimpleType.UInt32 };
        var viewModel = (OperationDurationParameterViewModel)GlobalOperationSettings.OperationFactory.CreateParameterViewModel(
            RalretraSimpleType.UInt32, parameter, "", "", "Timeout", argument, "tDuration");

        viewModel.Hours = 1;
        viewModel.Minutes = 2;

        Assert.Equal(3720u, argument.ValueAsUInt32);
        Assert.True(viewModel.Edited);
    }
}
