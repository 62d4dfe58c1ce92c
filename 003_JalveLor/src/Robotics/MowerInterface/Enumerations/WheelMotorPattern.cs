/*
 * Patterns 0–2; Unknown is 0 and the default value.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum WheelMotorPattern
    {
        Unknown,
        Normal,
        IgnoreCollisionAndBoundary
    }
}
