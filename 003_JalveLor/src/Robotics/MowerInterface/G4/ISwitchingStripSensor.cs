/*
 * Reports lifted state as bool?; cached defaults to true.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public interface ISwitchingStripSensor
    {
        Task<bool?> GetIsLifted(bool cached = true);
    }
}
