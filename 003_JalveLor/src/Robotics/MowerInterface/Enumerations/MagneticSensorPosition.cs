/*
 * Positions valued 0–10 in declared order; Unknown is 0 and Front, last, is 10.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum MagneticSensorPosition
    {
        Unknown,
        Left,
        Right,
        Center,
        FrontLeft,
        FrontRight,
        FrontCenter,
        RearLeft,
        RearRight,
        RearCenter,
        Front,
    }
}
