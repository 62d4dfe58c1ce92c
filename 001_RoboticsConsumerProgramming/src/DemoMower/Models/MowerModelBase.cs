using Robotics.DemoMower.Models;

namespace Robotics.ConsumerProgramming.DemoMower.Models
{
    public class MowerModelBase : MowerModel
    {
        public MowerModelBase()
        {
            // Shared battery defaults for every demo model. The level of 56 sits above the
            // simulation's stop level of 45.
            this.Battery = new()
            {
                BatteryLevel = 56,
                Life = 100,
                Current = 2000,
                Temperature = 20,
                Voltage = 18200
            };

            // Every demo model gets a file system, a fresh folder on this computer, so bundles can
            // send it files and install from them.
            this.FileSystem = new()
            {
                Available = true,
                Path = Directory.CreateTempSubdirectory("DemoMower").FullName
            };
        }
    }
}
