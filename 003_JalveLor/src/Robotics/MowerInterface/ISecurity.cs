using System;
using System.Threading.Tasks;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     Provides the interface for performing Login operations, which may or may not be required to use the underlying Grass
///     Cutter depending on platform, in the case of the Legacy platform several commands will become unavailable until
///     logged in, depending on the privileges required of the user.
/// </summary>
public interface ISecurity
{
    /// <summary>
    ///     Gets or sets Handler for eventual delegates of login failed
    /// </summary>
    /// <value>The on login failed.</value>
    public Action<string> OnLoginFailed { set; }

    /// <summary>
    ///     Performs a login against the mower.
    /// </summary>
    /// <returns>The login.</returns>
    /// <param name="user">The Grass Cutter to log into</param>
    /// <param name="accessLevel">The user's access level</param>
    /// <param name="primaryAccessKey">A reference to the CAN Communications subsystem form a session key is created</param>
    /// <param name="globalAccessKey">A reference to a global CAN Communications subsystem form a session key is created</param>
    public Task<bool> Login(UserProfile user, MowerAccessLevel accessLevel, uint primaryAccessKey,
        uint globalAccessKey, IMowerNode mowerNode = null);

    /// <summary>
    ///     Enters the operator pin code.
    /// </summary>
    public Task<bool> EnterOperatorPinCode(ushort pinCode);

    /// <summary>
    ///     Enters the pin code to circumvent Grass Cutter Theft Protection
    /// </summary>
    public Task<bool> EnterPinCode(MowerAccessLevel accessLevel, ushort pinCode);

    /// <summary>
    ///     Sets the pin code
    /// </summary>
    /// <param name="currentPinCode">Current pin code</param>
    /// <param name="newPinCode">New pin code</param>
    /// <returns>The success state of the operation</returns>
    public Task<bool> SetPinCode(ushort currentPinCode, ushort newPinCode);

    /// <summary>
    ///     Gets the current mower pin security code, if applicable
    /// </summary>
    /// <returns>The pin security code.</returns>
    public Task<PinSecurityCodeResult> GetPinSecurityCode();

    /// <summary>
    ///     Gets the login level.
    /// </summary>
    /// <returns>The login level.</returns>
    public Task<MowerAccessLevel?> GetLoginLevel();

    /// <summary>
    ///     Determines if the theft protection is currently enabled or not
    /// </summary>
    /// <returns>True if theft protection is enabled</returns>
    public Task<bool?> GetIsTheftProtectionEnabled();

    /// <summary>
    ///     Disables the theft protection.
    /// </summary>
    public Task<bool> DisableTheftProtection();

    /// <summary>
    ///     Get time when protected mower (theft protection) is blocked and pin code cannot circumvent block.
    ///     Connection to the cloud is needed, when mower is not locally connected.
    /// </summary>
    /// <returns>Timespan of time blocked, or null if not possible to get information.</returns>
    public Task<TimeSpan?> GetBlockedTime();
}
