/*
 * Checks that a polling Watch against a fake "Motor" node survives a failed send, and that
 * stopping a Sampler ends its watch. Node builds the fake node, whose callback throws IOException
 * once when failFirst is set and otherwise answers speed 7.
 */
using JalveLor.RalretraParser;
using JalveLor.UnitTesting;
using JalveLor.Watches;
using Xunit;

namespace Robotics.Tests;

public class WatchTests
{
    // A fake node answering "Motor.GetSpeed()"; the first answer is a lost link when failFirst is set.
    private static FakeNode Node(bool failFirst)
    {
        // calls is captured by the callback, so only its first invocation throws and every later
        // one answers.
        var calls = 0;
        var node = new RalretraUnitTestEnvironment().CreateNode(1, "Motor");
        node.AddCallbackCommand("Motor.GetSpeed()", () =>
        {
            if (failFirst && calls++ == 0) throw new IOException("link lost");
            return new Dictionary<string, object> { ["speed"] = 7u };
        });
        return node;
    }

    [Fact]
    public void WatchKeepsPollingAfterAFailedSend()
    {
        var watch = new Watch("Motor.GetSpeed()", Node(failFirst: true), null, 20);
        var failures = new List<string>();
        var response = new TaskCompletionSource<RalretraElement>();
        watch.WatchFailed += (_, message) => failures.Add(message);
        watch.WatchResponseTriggered += (_, e) => response.TrySetResult(e);

        watch.Start(20);
        // A response after the failure shows polling went on; Wait returns false after 5 s without
        // one.
        var answered = response.Task.Wait(5000);
        watch.End();

        Assert.True(answered);
        Assert.Equal(["link lost"], failures);
    }

    [Fact]
    public void StoppedSamplerEndsItsWatchAtOnce()
    {
        var watch = new Watch("Motor.GetSpeed()", Node(failFirst: false), null, 20);
        var sampler = new Sampler(watch, 20, 60000);

        sampler.Stop();

        // SpinUntil returns false if IsDone is still false after 5 s.
        Assert.True(SpinWait.SpinUntil(() => sampler.IsDone, 5000));
    }
}
