/*
 * Explicit values 0 to 7, so a raw number casts straight to its member; casting 8 or more yields
 * an unnamed value.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum GnssSignalQualityIndicator
    {
        NoSignal = 0,
        SearchingSignal = 1,
        SignalAcquired = 2,
        SignalUnusable = 3,
        SignalLockedAndSynced = 4,
        SignalLockedLowQuality = 5,
        SignalLockedMediumQuality = 6,
        SignalLockedHighQuality = 7
    }
}
