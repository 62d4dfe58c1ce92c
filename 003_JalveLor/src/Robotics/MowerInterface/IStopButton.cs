using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface into the Stop Button of a mower
/// </summary>
public interface IStopButton
{
    /// <summary>
    ///     Get whether or not the stop button is pressed
    /// </summary>
    /// <returns>
    ///     TRUE if the stop button is activated (Pressed Down), FALSE if the stop button is not activated (LEFT).
    ///     NULL if it returns a fence unit status
    /// </returns>
    public Task<bool?> GetIsStopButtonActive(bool isResilient = false, bool cached = true);

    /// <summary>
    ///     Starts calibration of the stop button
    /// </summary>
    public Task<bool> CalibrateStopButton();

    /// <summary>
    ///     Returns true if the stop button is calibrated
    /// </summary>
    public Task<bool?> IsStopButtonCalibrated();
}
