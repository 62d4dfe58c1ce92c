/*
 * The default value is Primary, not None, because None is declared last as 3.
 */
namespace JalveLor.Robotics.Cloud.Devices
{
    public enum DeviceAccessKey
    {
        Primary,
        Secondary,
        Global,
        None
    }
}
