/*
 * Levels 0–6: Unknown 0, Custom 1, then VeryLow to VeryHigh.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum GeofenceSensitivity
    {
        Unknown,

        Custom,

        VeryLow,

        Low,

        Medium,

        High,

        VeryHigh
    }
}
