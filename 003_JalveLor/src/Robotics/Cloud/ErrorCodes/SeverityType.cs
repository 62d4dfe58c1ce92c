/*
 * Five severity levels, numbered 0 for Information through 4 for FatalError.
 */
namespace JalveLor.Robotics.Cloud.ErrorCodes
{
    public enum SeverityType
    {
        Information,
        Warning,
        AutoResolveableError,
        ConfirmableError,
        FatalError
    }
}
