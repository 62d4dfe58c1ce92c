/*
 * These board kinds add nothing to BaseBoardInfo except the CloudName prefix under which
 * AddCloudConfig stores their values. For example, "usboard" gives keys such as "usboarduid".
 * Configuration numbers the kinds it holds in lists (motor control, magnetic, loop and cutting
 * disk boards) from 1, so the first loop board's keys start with "loopboard1".
 */
namespace JalveLor.Robotics.MowerInterface.Models
{
    public class UltrasonicBoard : BaseBoardInfo
    {
        internal override string CloudName => "usboard";
    }

    public class MmiBoard : BaseBoardInfo
    {
        internal override string CloudName => "mmiboard";
    }

    public class RtkBoard : BaseBoardInfo
    {
        internal override string CloudName => "rtkboard";
    }

    public class AccessoryHubBoard : BaseBoardInfo
    {
        internal override string CloudName => "accessoryhubboard";
    }

    public class RadarBoard : BaseBoardInfo
    {
        internal override string CloudName => "radarboard";
    }

    public class VisionBoard : BaseBoardInfo
    {
        internal override string CloudName => "visionboard";
    }

    public class MotorControlBoard : BaseBoardInfo
    {
        internal override string CloudName => "motorcontrolboard";
    }

    public class MagneticBoard : BaseBoardInfo
    {
        internal override string CloudName => "magneticboard";
    }

    public class LoopBoard : BaseBoardInfo
    {
        internal override string CloudName => "loopboard";
    }

    public class CuttingDiskBoard : BaseBoardInfo
    {
        /// <summary>
        /// This prefix has no "board" suffix, so the keys read "cuttingdisk1uid", "cuttingdisk2uid"
        /// and so on.
        /// </summary>
        internal override string CloudName => "cuttingdisk";
    }
}
