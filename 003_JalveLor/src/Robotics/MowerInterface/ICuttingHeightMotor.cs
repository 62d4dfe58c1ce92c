using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface into the Cutting Height Motor of a mower
/// </summary>
public interface ICuttingHeightMotor : IComponentReady
{
    /// <summary>
    ///     Attempts to get the absolute height of the cutting distance
    /// </summary>
    /// <returns>The absolute height of the cutting height distance</returns>
    public Task<byte?> GetCuttingHeight(bool cached = true);


    /// <summary>
    ///     Attempts to get the relative height of the cutting distance
    /// </summary>
    /// <returns>The relative height of the cutting height distance</returns>
    public Task<byte?> GetRelativeCuttingHeight(bool cached = true);

    /// <summary>
    ///     Attempts to get the current used by the Cutting Height Motor
    /// </summary>
    /// <returns>The current used by the the Cutting Height Motor</returns>
    public Task<short?> GetMotorCurrent(bool cached = true);

    /// <summary>
    ///     Sets the target height of the cutting height
    /// </summary>
    /// <param name="height">The absolute target height</param>
    /// <returns>The success state of the operation</returns>
    public Task<bool> SetTargetHeight(byte height);

    /// <summary>
    ///     Gets the target height of the cutting height
    /// </summary>
    /// <returns>The target height of the cutting height</returns>
    public Task<byte?> GetTargetHeight(bool cached = true);

    /// <summary>
    ///     Sets the relative target height of the cutting height
    /// </summary>
    /// <param name="preScaledHeight">The relative (pre-scaled) target height</param>
    /// <returns>The success state of the operation</returns>
    public Task<bool> SetRelativeTargetHeight(byte preScaledHeight);

    /// <summary>
    ///     Moves the cutting height to the target height
    /// </summary>
    /// <returns>The success state of the operation</returns>
    public Task<bool> GoToTargetHeight();

    /// <summary>
    ///     Starts calibration of the cutting height motor
    /// </summary>
    /// <returns>The success state of the operation</returns>
    public Task<bool> Calibrate();

    /// <summary>
    ///     Gets a value indicating whether or not the Cutting Height was idle
    /// </summary>
    /// <returns>TRUE if the cutting height motor is idle</returns>
    public Task<bool?> IsIdle(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether or not the Cutting Height is having an error
    /// </summary>
    /// <returns>TRUE if the cutting height motor has an error</returns>
    public Task<bool?> HasError(bool cached = true);

    /// <summary>
    ///     Enables the cutting height motor
    /// </summary>
    /// <returns>The success state of the operation</returns>
    public Task<bool> EnableHeightMotor();

    /// <summary>
    ///     Sets the left and right offsets of the cutting height
    /// </summary>
    /// <param name="offsetLeft">The left offset</param>
    /// <param name="offsetRight">The right offset</param>
    /// <returns>The success state of the operation</returns>
    public Task<bool> SetOffset(short offsetLeft, short offsetRight);

    /// <summary>
    ///     Gets the left and right offsets of the cutting height
    /// </summary>
    /// <returns>The left and right offsets</returns>
    public Task<(short? LeftOffset, short? RightOffset)> GetOffset();
}
