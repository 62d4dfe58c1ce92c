using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Interface for a station-specific component.
/// </summary>
public interface ISmartComponent
{
    /// <summary>
    ///     Checks if the component exists.
    /// </summary>
    /// <returns>True if it exists, and false if not.</returns>
    public Task<bool> CheckExists(bool cached = true);
}
