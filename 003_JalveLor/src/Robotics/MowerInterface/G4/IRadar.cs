/*
 * Radar component with ComponentInfo and IComponentReady readiness, answering queries about a
 * sphere given by x, y, z and radius.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public interface IRadar : IComponentReady
    {
        IComponentInfo ComponentInfo { get; }
        
        Task<StrongestSphereData> GetStrongestSpherePoint(int x, int y, int z, int radius);

        Task<bool?> GetIfObjectStrongestSphere(int x, int y, int z, int radius);

        Task<bool> GetRadarConnected();

    }
}
