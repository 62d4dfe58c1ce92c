using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
/// Contains result from get securityCodes.GetCodeInMemory() call
/// </summary>
public class PinSecurityCodeResult
{
    /// <summary>
    /// Gets or sets Result of PIN code.
    /// </summary>
    public SecurityCodeType Type { get; set; }

    /// <summary>
    /// Gets or sets PIN code value from mower.
    /// </summary>
    public string SecurityCode { get; set; }
}
