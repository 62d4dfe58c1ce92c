/*
 * Explicit motor indices: Left is 0 and Right is 1.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum CuttingHeightMotorIndex
    {
        Left = 0,
        Right = 1,
    }
}
