/*
 * Reports the running application version and checks whether a newer one exists.
 */
namespace Robotics.ConsumerProgramming.Interfaces
{
    public interface IApplicationUpdateManager
    {
        string GetApplicationVersion();
        Task<bool> CheckForUpdate();
    }
}
