/*
 * Declares a Cache property and an awaitable RenewCache method.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.Cache
{
    public interface ICache
    {
        Cache Cache { get; }

        Task RenewCache();
    }
}
