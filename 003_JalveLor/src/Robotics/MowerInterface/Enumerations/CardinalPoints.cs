/*
 * Four diagonal directions valued 0 to 3 in declared order.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum CardinalPoints
    {
        NorthEast,
        NorthWest,
        SouthEast,
        SouthWest
    }
}
