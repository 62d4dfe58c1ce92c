/*
 * Quality levels 0–5; Unknown is last, so NoSignal is the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum ComBoardRelativeSignalQuality
    {
        NoSignal,
        Bad,
        Ok,
        Good,
        High,
        Unknown
    }
}
