/*
 * Kinds of Ralretra attribute; Undefined is zero, the default value.
 */
namespace JalveLor.RalretraParser
{
    public enum RalretraAttributeKind
    {
        Undefined    = 0,
        Setting      = 1,
        RealTimeData = 2,
        DeviceInfo   = 3
    }
}
