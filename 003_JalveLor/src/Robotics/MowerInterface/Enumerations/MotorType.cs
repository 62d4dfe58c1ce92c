/*
 * Byte-backed motor kinds 4–8; default(MotorType) is 0, which has no member.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum MotorType : byte
    {
        NormalMotors = 4,
        Standard = 5,
        Ultrasilent = 6,
        SeiMotors = 7,
        MinebeaMotors = 8
    }
}
