/*
 * Two colors: White is 0, the default, and Orange is 1.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum ToplightColor
    {
        White,
        Orange
    }
}
