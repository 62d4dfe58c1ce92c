/*
 * Exposes a temperature read and an enabled flag, both nullable.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

public interface IFrostSensor
{
    public Task<float?> GetTemperature(bool cached = true);

    public Task<bool?> GetIsEnabled();
}
