/*
 * Three sensitivity values 0–2; Unknown is 0 and the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum LoopSensitivity
    {
        Unknown,
        Normal,
        High,
    }
}
