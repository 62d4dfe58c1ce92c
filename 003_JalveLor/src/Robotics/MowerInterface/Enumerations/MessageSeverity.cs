/*
 * Severity values 0–7 in declared order; Unknown is 0, Ignore 7.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum MessageSeverity
    {
        Unknown,
        Fatal,
        Error,
        Warning,
        Info,
        Debug,
        SoftwareError,
        Ignore
    }
}
