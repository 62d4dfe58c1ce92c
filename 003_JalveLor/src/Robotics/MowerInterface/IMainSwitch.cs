using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Mower Interface to the Main Switch
/// </summary>
public interface IMainSwitch
{
    /// <summary>
    ///     Gets a value indicating whether the main switch is activated or not.
    /// </summary>
    /// <value><c>true</c> if the main switch is activated; otherwise, <c>false</c>.</value>
    public Task<bool?> GetMainSwitchActivated(bool cached = true);
}
