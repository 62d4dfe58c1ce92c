using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface into the mower Head lights
/// </summary>
public interface IHeadlights
{
    /// <summary>
    ///     Gets a value indicating whether the mower supports themes in his headlights
    /// </summary>
    /// <value>
    ///     <c>true</c> if has theme; otherwise, <c>false</c>.
    /// </value>
    public bool HasTheme { get; }

    /// <summary>
    ///     Turns on a headlight with index (left or right)
    /// </summary>
    public Task SetOn(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite);

    /// <summary>
    ///     Turns off a headlight with index (left or right)
    /// </summary>
    public Task SetOff(HeadLightIndex index = HeadLightIndex.RightHeadlightWhite);

    /// <summary>
    ///     Gets a value indicating whether this instance is hardware available.
    ///     HW "available" means "have power", not just "exists".
    /// </summary>
    /// <returns>value indicating whether this instance is hardware available.</returns>
    public Task<bool?> GetAvailable(bool cached = true);

    /// <summary>
    ///     Gets headlight theme.
    /// </summary>
    /// <returns>Current theme.</returns>
    public Task<HeadlightTheme> GetTheme();

    /// <summary>
    ///     Sets headlight theme.
    /// </summary>
    public Task SetTheme(HeadlightTheme theme = HeadlightTheme.HeadlightsSolidOrange);
}
