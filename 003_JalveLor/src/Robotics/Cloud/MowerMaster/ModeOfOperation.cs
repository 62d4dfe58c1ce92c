namespace JalveLor.Robotics.Cloud.MowerMaster;

/// <summary>
/// Enumeration values representing the modes of operation available to mower.
/// </summary>
public enum ModeOfOperation
{
    /// <summary>
    /// Zero means no mode has been reported; the remaining values follow it in order.
    /// </summary>
    NULL = 0,
    IMOWERAPP_MODE_HOME,
    IMOWERAPP_MODE_MANUAL,
    IMOWERAPP_MODE_AUTO,
    IMOWERAPP_MODE_DEMO,
    IMOWERAPP_MODE_POI
}
