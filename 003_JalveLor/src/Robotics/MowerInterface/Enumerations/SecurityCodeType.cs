/*
 * Two code formats: Character12 is 0, the default, and Byte256 is 1.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum SecurityCodeType
    {
        Character12,
        Byte256,
    }
}
