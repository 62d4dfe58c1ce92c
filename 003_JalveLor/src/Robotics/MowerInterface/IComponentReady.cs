/*
 * Single-member interface through which components report their ReadyState, with no cached flag.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface
{
    public interface IComponentReady
    {
        public Task<JalveLor.Robotics.MowerInterface.Enumerations.ReadyState> GetReadyState();
    }
}
