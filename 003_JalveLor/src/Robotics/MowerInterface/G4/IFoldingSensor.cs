/*
 * Reports folded state as bool?; cached defaults to true.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public interface IFoldingSensor
    {
        Task<bool?> GetIsFolded(bool cached = true);
    }
}
