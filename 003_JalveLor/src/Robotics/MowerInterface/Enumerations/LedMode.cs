/*
 * Explicit modes 0–3; Off is 0 and therefore the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum LedMode
    {
        Off = 0,
        On = 1,
        Flashing = 2,
        Pulsing = 3
    }
}
