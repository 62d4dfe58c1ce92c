/*
 * Status values 0–3; Startup is 0, so it's the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum GnssStatus
    {
        Startup,
        Ok,
        Halted,
        Error
    }
}
