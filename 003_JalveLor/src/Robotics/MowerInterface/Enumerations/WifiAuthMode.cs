/*
 * Explicit authentication codes 0 to 7; Open is 0, so it is also the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum WifiAuthMode
    {
        Open = 0,
        WEP = 1,
        WPA_PSK = 2,
        WPA2_PSK = 3,
        WPA_WPA2_PSK = 4,
        WPA2_ENTERPRISE = 5,
        WPA3_PSK = 6,
        WPA2_WPA3_PSK = 7
    }
}
