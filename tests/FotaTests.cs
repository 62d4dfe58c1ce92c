using System.Security.Cryptography;
using FotaBackend;
using Robotics.DemoMower;
using Robotics.DemoMower.Behaviors;
using Robotics.DemoMower.Exceptions;
using Robotics.DemoMower.Models;
using Xunit;

namespace Robotics.Tests;

public class FotaTests
{
    // MowerCrypto signs with the first *.pem in the working directory and keeps it for the process: one key for all tests.
    private static readonly Lazy<RSA> MowerKey = new(() =>
    {
        var key = RSA.Create(2048);
        File.WriteAllText("fota-test-key.pem", key.ExportRSAPrivateKeyPem());
        return key;
    });

    // The mower checks the backend's TLS certificate against the machine's trust store, which a test cannot extend:
    // here the two talk plain TCP (the stand-in's start serves TLS).
    private static async Task<(uint SerialNumber, bool Accepted, Task Behavior, FotaBackendServer Backend)> RegisterAsync(
        RSA keyTheBackendKnows, CancellationToken cancel)
    {
        var backend = new FotaBackendServer(null, keyTheBackendKnows);
        backend.Start();
        var model = new MowerModel
        {
            Fota = { Enabled = true, Available = true, HostName = "localhost", Port = (ushort)backend.Port },
            System = { SerialNumber = 170501234 }
        };
        var behavior = new FotaBehavior(useSsl: false).ExecuteAsync(new DemoMower.DemoMower(model), cancel);
        var registration = await backend.Registration.WaitAsync(TimeSpan.FromSeconds(20));
        return (registration.SerialNumber, registration.Accepted, behavior, backend);
    }

    [Fact]
    public async Task MowerRegistersWithSignedChallengeAndThenServesTheBackend()
    {
        using var cancel = new CancellationTokenSource();
        var (serial, accepted, behavior, backend) = await RegisterAsync(MowerKey.Value, cancel.Token);
        using (backend)
        {
            Assert.Equal((170501234u, true), (serial, accepted));
            // LinkManager.Ping (request 22) from the backend, answered by the mower (response 23).
            var reply = await backend.SendAsync(0, 0, [22]);
            Assert.Equal(23, reply[0]);
            Assert.False(behavior.IsCompleted);
            cancel.Cancel();
        }
    }

    [Fact]
    public async Task BackendRefusesAChallengeSignedWithAnotherKey()
    {
        using var otherKey = RSA.Create(2048);
        _ = MowerKey.Value;
        var (_, accepted, behavior, backend) = await RegisterAsync(otherKey, CancellationToken.None);
        using (backend)
        {
            Assert.False(accepted);
            await Assert.ThrowsAsync<DemoMowerException>(() => behavior);
        }
    }
}
