/*
 * Plain mower data: a serial number and availability, plus a standby flag in ExtendedMowerModel.
 */
namespace JalveLor.Robotics.Cloud.ProxyInCloud
{
    public class MowerModel
    {
        public uint SerialNumber { get; set; }

        public bool IsAvailable { get; set; }
    }

    public class ExtendedMowerModel : MowerModel
    {
        public bool InStandby { get; set; }
    }
}
