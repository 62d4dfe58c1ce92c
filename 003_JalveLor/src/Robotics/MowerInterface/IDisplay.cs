using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface into the Mower Display
/// </summary>
public interface IDisplay : IComponentReady
{
    /// <summary>
    /// Exposes the display's component information alongside the readiness contract inherited from
    /// IComponentReady, so callers can query both through one reference.
    /// </summary>
    IComponentInfo ComponentInfo { get; }

    /// <summary>
    ///     Sets the display backlight to on (for G1, this applies both to the main screen and the keypad)
    /// </summary>
    /// <returns>Success state</returns>
    public Task<bool> SetBackLightOn();

    /// <summary>
    ///     Sets the display backlight to off (for G1, this applies both to the main screen and the keypad)
    /// </summary>
    public Task<bool> SetBackLightOff();

    /// <summary>
    ///     Sets the display to the selected test pattern
    /// </summary>
    /// <param name="testPattern">Display test pattern</param>
    /// <returns>As success</returns>
    public Task<bool> SetTestPattern(DisplayTestPattern testPattern);
}
