/*
 * Firmware update states; UpdateMowerPage starts at NotStarted and renders one view for each.
 */
namespace Robotics.ConsumerProgramming.Enums
{
    public enum ProgrammingStatus
    {
        NotStarted,
        InProgress,
        Completed,
        Failed
    }
}
