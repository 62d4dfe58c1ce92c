/*
 * Runs Python through the scripting layer against live objects. One script file edits a demo
 * mower's model, and the model is checked afterwards. A firmware check script fails inside its
 * method, and the failure must reach the ScriptError event. An Interval repeats a request on an
 * AlleZo that was never opened. Script files go to the temp folder under unique names and are
 * deleted in finally blocks, so a failing run still removes them.
 */
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.RalretraScripting;
using Robotics.DemoMower.Scripting;
using Xunit;

namespace Robotics.Tests;

public class PythonEnvironmentTests
{
    [Fact]
    public void PythonFileChangesTheDemoMowersModel()
    {
        using var mower = new DemoMower.DemoMower();
        // The N format gives a GUID without hyphens, so each run writes its own file.
        var script = Path.Combine(Path.GetTempPath(), $"mower-{Guid.NewGuid():N}.py");
        File.WriteAllText(script, """
            model = demoMower.MowerModel
            model.Pin = 4321
            model.Battery.BatteryLevel = model.Battery.BatteryLevel + 15
            logger.Info("pin and battery set")
            """);
        try
        {
            // The script uses the names demoMower and logger, so the environment must provide both
            // to the file it runs.
            new PythonEnvironment(mower).ExecutePythonFile(script);
        }
        finally
        {
            File.Delete(script);
        }

        // 15 is the fresh mower's starting level plus 15, so the level started at 0.
        Assert.Equal((4321, 15), (mower.MowerModel.Pin, mower.MowerModel.Battery.BatteryLevel));
    }

    // A firmware check script that fails inside its check method is reported to the caller.
    [Fact]
    public void AFailingCheckMethodRaisesScriptError()
    {
        var script = Path.Combine(Path.GetTempPath(), $"check-{Guid.NewGuid():N}.py");
        File.WriteAllText(script, """
            def check():
                raise Exception("board not answering")
            """);
        var errors = new List<string>();
        try
        {
            var checker = new CheckFirmwareByScript(null, null, null);
            checker.ScriptError += (_, e) => errors.Add(e);
            // Run is given the file and the name of the function to call inside it.
            checker.Run(script, "check");
        }
        finally
        {
            File.Delete(script);
        }

        Assert.Contains(errors, e => e.Contains("board not answering"));
    }

    // An interval whose request is refused may be stopped from its own ResponseError handler.
    [Fact]
    public async Task AnIntervalCanBeStoppedFromItsOwnResponseErrorHandler()
    {
        // This AlleZo has only a parser and is never opened, so the interval's request fails and
        // raises ResponseError.
        using var alleZo = new AlleZo(null, null, null, null, null, new Parser());
        var interval = new Interval(alleZo, "LinkManager.GetVersionString()", 10, true, 100, CancellationToken.None);
        var stopped = new TaskCompletionSource();
        interval.ResponseError += (_, _) =>
        {
            // Stop is called inside the interval's own event. WaitAsync fails the test after 10
            // seconds if the handler never completes.
            interval.Stop();
            stopped.TrySetResult();
        };

        interval.Start();

        await stopped.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }
}
