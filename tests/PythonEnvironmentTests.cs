using Robotics.DemoMower.Scripting;
using Xunit;

namespace Robotics.Tests;

public class PythonEnvironmentTests
{
    [Fact]
    public void PythonFileChangesTheDemoMowersModel()
    {
        using var mower = new DemoMower.DemoMower();
        var script = Path.Combine(Path.GetTempPath(), $"mower-{Guid.NewGuid():N}.py");
        File.WriteAllText(script, """
            model = demoMower.MowerModel
            model.Pin = 4321
            model.Battery.BatteryLevel = model.Battery.BatteryLevel + 15
            logger.Info("pin and battery set")
            """);
        try
        {
            new PythonEnvironment(mower).ExecutePythonFile(script);
        }
        finally
        {
            File.Delete(script);
        }

        Assert.Equal((4321, 15), (mower.MowerModel.Pin, mower.MowerModel.Battery.BatteryLevel));
    }
}
