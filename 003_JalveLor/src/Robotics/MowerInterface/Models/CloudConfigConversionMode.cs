/*
 * Internal conversion modes: Default (0) or IgnoreCuttingDeckPrefix (1).
 */
namespace JalveLor.Robotics.MowerInterface.Models
{
    internal enum CloudConfigConversionMode
    {
        Default,
        IgnoreCuttingDeckPrefix
    }
}
