/*
 * SIM kinds 0–2; Undefined is 0 and therefore the default value.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum SimCardType
    {
        Undefined,
        Plastic,
        ESim
    }
}
