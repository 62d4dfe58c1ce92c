/*
 * Switches single lights on or off and reports availability, with the orange tail light as the
 * default index.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

public interface ITaillights
{
    public Task SetOn(HeadLightIndex index = HeadLightIndex.TailLightOrange);

    public Task SetOff(HeadLightIndex index = HeadLightIndex.TailLightOrange);

    public Task<bool?> GetAvailable(bool cached = true);
}
