using NLog;
using JalveLor.Robotics.Cloud.Authentication;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

/// <summary>
/// Login, PIN code and theft protection through the mower's authentication and security settings
/// commands; the mower itself checks the keys and PIN codes it is given.
/// </summary>
public class Security : ComponentBase, ISecurity
{
    private const string LoginMessage = "Authentication.Login(accessLevel:{0}, primaryAccessKey:{1}, globalAccessKey:{2})";
    private const string EnterPinCodeMessage = "Authentication.EnterPinCode(accessLevel:{0}, pinCode:{1})";
    private const string GetLoginLevelMessage = "Authentication.GetLoginLevel()";
    private const string GetSecurityCodeMessage = "Authentication.GetSecurityCode()";
    private const string BlockedTimeMessage = "Authentication.GetBlockedTime()";
    private const string SetPinCodeMessage = "SystemSettings.SetPinCode(currentPIN1:{0}, newPIN1:{1})";
    private const string SecuritySettingsMessage = "SystemSettings.GetSecuritySettings()";
    private const string DisableTheftProtectionMessage = "SystemSettings.DisableTheftProtection()";
    private const string LoginLevelValue = "loginLevel";
    private const string SecurityCodeValue = "securityCode";
    private const string BlockedTimeValue = "blockedTime";
    private const string SecurityFunctionsValue = "securityFunctions";
    /// <summary>
    /// Bit 0 of the security functions mask is the basic theft protection.
    /// </summary>
    private const int BasicTheftProtectionBit = 1;

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private Action<string> _onLoginFailed;

    public Security(SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
    }

    public Action<string> OnLoginFailed { set => _onLoginFailed = value; }

    /// <summary>
    /// Single-node mower: the node is not used. A refused login is reported to OnLoginFailed.
    /// </summary>
    public async Task<bool> Login(UserProfile user, MowerAccessLevel accessLevel, uint primaryAccessKey,
        uint globalAccessKey, IMowerNode mowerNode = null)
    {
        var response = await SendHelper.ExecFunction(string.Format(LoginMessage, (int)accessLevel, primaryAccessKey, globalAccessKey));
        if (!response.Failed)
            return true;

        _logger.Warn("Login at level {AccessLevel} failed", accessLevel);
        _onLoginFailed?.Invoke($"Login failed at level {accessLevel}");
        return false;
    }

    public Task<bool> EnterOperatorPinCode(ushort pinCode) => EnterPinCode(MowerAccessLevel.Operator, pinCode);

    public async Task<bool> EnterPinCode(MowerAccessLevel accessLevel, ushort pinCode) =>
        !(await SendHelper.ExecFunction(string.Format(EnterPinCodeMessage, (int)accessLevel, pinCode))).Failed;

    public async Task<bool> SetPinCode(ushort currentPinCode, ushort newPinCode) =>
        !(await SendHelper.ExecFunction(string.Format(SetPinCodeMessage, currentPinCode, newPinCode))).Failed;

    /// <summary>
    /// The G3 security code is a 12-character string; null when the mower gives none.
    /// </summary>
    public async Task<PinSecurityCodeResult> GetPinSecurityCode()
    {
        var code = await SendHelper.GetString(GetSecurityCodeMessage, SecurityCodeValue);
        return string.IsNullOrEmpty(code) ? null : new PinSecurityCodeResult { Type = SecurityCodeType.Character12, SecurityCode = code };
    }

    public async Task<MowerAccessLevel?> GetLoginLevel() =>
        (MowerAccessLevel?)await SendHelper.GetNullableUInt8(GetLoginLevelMessage, LoginLevelValue);

    public async Task<bool?> GetIsTheftProtectionEnabled()
    {
        var securityFunctions = await SendHelper.GetNullableInt32(SecuritySettingsMessage, SecurityFunctionsValue);
        return securityFunctions == null ? null : (securityFunctions.Value & BasicTheftProtectionBit) != 0;
    }

    public async Task<bool> DisableTheftProtection() =>
        !(await SendHelper.ExecFunction(DisableTheftProtectionMessage)).Failed;

    /// <summary>
    /// The mower reports the blocked time in seconds.
    /// </summary>
    public async Task<TimeSpan?> GetBlockedTime()
    {
        var seconds = await SendHelper.GetNullableUInt32(BlockedTimeMessage, BlockedTimeValue);
        return seconds == null ? null : TimeSpan.FromSeconds(seconds.Value);
    }
}
