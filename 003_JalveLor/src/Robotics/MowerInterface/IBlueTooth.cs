/*
 * Exposes a Bluetooth component's application and boot software version strings, each getter
 * taking a cached flag that defaults to true.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface
{
    public interface IBlueTooth : ISmartComponent
    {
        public Task<string> GetSoftwareVersion(bool cached = true);

        public Task<string> GetBootSoftwareVersion(bool cached = true);
    }
}
