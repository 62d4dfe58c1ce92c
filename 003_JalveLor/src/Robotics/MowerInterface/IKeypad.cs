using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface into the mower Keypad
/// </summary>
public interface IKeypad : IComponentReady
{
    /// <summary>
    ///     Starts the keypad test mode
    /// </summary>
    public Task<bool> StartKeypadTest();

    /// <summary>
    ///     Exits the keypad test mode
    /// </summary>
    public Task<bool> StopKeypadTest();

    /// <summary>
    ///     Gets the currently pressed key
    /// </summary>
    /// <returns>The currently pressed keypad key</returns>
    public Task<KeypadKey> GetKeypadKey(bool cached = true);
}
