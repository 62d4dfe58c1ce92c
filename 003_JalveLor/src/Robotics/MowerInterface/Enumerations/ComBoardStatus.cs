/*
 * Connection, SIM and pairing states valued 0 to 15 in declared order; Connected is 0 and
 * therefore the default value.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum ComBoardStatus
    {
        Connected,
        NotConnected,
        Blocked,
        NoDataSent,
        AirplaneMode,
        SimPinRequired,
        SimPin2Required,
        SimPukRequired,
        SimPuk2Required,
        SimCardLocked,
        SimCardGenericError,
        NoSimCard,
        NotPaired,
        Paired,
        Unknown,
        Unavailable
    }
}
