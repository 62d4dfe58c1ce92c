/*
 * Status values 0–3; Startup is 0, so it's the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum RadioStatus
    {
        Startup,
        Ok,
        Halted,
        Error
    }
}
