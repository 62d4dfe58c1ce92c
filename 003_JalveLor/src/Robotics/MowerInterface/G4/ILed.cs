/*
 * LED control: enable or disable control, read or write top, center and bottom colors as uint, and
 * get or set the LedMode. Getters return nullable values and default to cached = true; setters
 * report success as Task<bool>.
 */
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public interface ILed
    {
        Task<bool> EnableLedControl();

        Task<bool> DisableLedControl();

        Task<uint?> GetTopColor(bool cached = true);

        Task<uint?> GetCenterColor(bool cached = true);

        Task<uint?> GetBottomColor(bool cached = true);

        Task<bool> SetTopColor(uint newColor);

        Task<bool> SetCenterColor(uint newColor);

        Task<bool> SetBottomColor(uint newColor);

        Task<bool> SetColor(uint newColor, uint index);

        Task<LedMode?> GetMode(bool cached = true);

        Task<bool> SetMode(LedMode ledMode);
    }
}
