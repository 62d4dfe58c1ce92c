/*
 * Six LED channels, red, green and blue for two LEDs, valued 0–5.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum CsLedPosition
    {
        Led1Red,
        Led1Green,
        Led1Blue,
        Led2Red,
        Led2Green,
        Led2Blue
    }
}
