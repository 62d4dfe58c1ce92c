using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Contains properties of the status of a mower.
/// </summary>
public interface IMowerStatus : IErrorMessageHandler
{
    /// <summary>
    ///     Gets The mower's operating statistics
    /// </summary>
    public IOperatingStatistics OperatingStatistics { get; }

    /// <summary>
    ///     Confirms that a warning is handled.
    /// </summary>
    public Task<bool> ConfirmWarnings();

    /// <summary>
    ///     Gets a value indicating whether the mower is charging or not.
    /// </summary>
    /// <value><c>true</c> if the mower is charging; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsCharging(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether the mower is in the charging station or not.
    /// </summary>
    /// <value><c>true</c> if the mower is in the charging station; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsInChargingStation(bool cached = true);

    /// <summary>
    ///     Gets the approximate percentage heuristically calculated, that the battery is charged to, not correlating with any
    ///     specific real-world charge amount.
    ///     If  greater than 100, then battery is overcharged, never below 0.
    /// </summary>
    /// <value>The battery percent.</value>
    public Task<byte?> GetBatteryPercent(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether the mower is in power up state or not.
    /// </summary>
    /// <value><c>true</c> if the mower is in power up state; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsInPowerUpState(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether the mower is in boot mode or not.
    /// </summary>
    /// <value><c>true</c> if the mower is in boot mode; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsInBootMode(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether the mower is in a fatal error state or not.
    /// </summary>
    /// <value><c>true</c> if the mower is in a fatal error state; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsInFatalErrorState(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether the mower is in a error state or not.
    /// </summary>
    /// <value><c>true</c> if the mower is in a error state; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsInErrorState(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether a valid pincode has been entered or not.
    /// </summary>
    /// <value><c>true</c> if a valid pincode has been entered; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsEnterPinCodeRequired(bool cached = true);

    /// <summary>
    ///     Gets if the mower is in a fatal error state during power up or not.
    /// </summary>
    /// <value><c>true</c> if the mower is in a fatal error state during power up; otherwise, <c>false</c>.</value>
    public Task<bool?> GetFatalErrorDuringPowerUp(bool cached = true);

    /// <summary>
    ///     Gets a value indicating whether the message list has any warning, error or fatal error.
    /// </summary>
    /// <value><c>true</c> if the message list has warning, error or fatal error; otherwise, <c>false</c>.</value>
    public Task<bool?> MessageListHasWarning(bool cached = true);

    /// <summary>
    ///     Restarts the power.
    /// </summary>
    public Task<bool> RestartMower();

    /// <summary>
    ///     Sends keep alive.
    /// </summary>
    public Task<bool> KeepAlive();

    /// <summary>
    ///     Gets a value indicating whether the mower has keep alive feature or not.
    /// </summary>
    /// <value><c>true</c> if the mower has keep alive feature; otherwise, <c>false</c>.</value>
    public Task<bool> KeepAliveAvailable();

    /// <summary>
    ///     Determines the error/warning reason for no mowing time is confirmed in order to preform it.
    /// </summary>
    public Task<bool> ConfirmFault();

    /// <summary>
    ///     Gets a value indicating whether the mower is blocked.
    /// </summary>
    /// <value><c>true</c> if the mower is blocked; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsBlocked(bool cached = true);

    /// <summary>
    ///     Get time when mower got a block or error that cannot be confirmed by operator.
    /// </summary>
    /// <returns>Timespan of time blocked, or null if not possible to get information.</returns>
    public Task<TimeSpan?> GetBlockedTime();

    /// <summary>
    ///     Gets a value indicating whether the mower state is possible to confirm by operator.
    /// </summary>
    /// <value><c>true</c> if the mower state can be confirmed by operator; otherwise, <c>false</c>.</value>
    public Task<bool?> GetIsErrorConfirmable();

    /// <summary>
    ///     Determines whether operator is logged in to the mower.
    /// </summary>
    public Task<bool?> CheckOperatorLoggedIn();
}
