/*
 * Sets a colour and mode for the top lights, or turns them off.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

public interface IToplights
{
    public Task SetMode(ToplightColor color, LedMode mode);

    public Task SetOff();
}
