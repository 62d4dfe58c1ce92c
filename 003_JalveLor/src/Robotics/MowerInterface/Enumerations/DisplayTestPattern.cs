/*
 * Four display patterns valued 0–3; Normal is 0, the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum DisplayTestPattern
    {
        Normal,

        LightAllPixels,

        DimAllPixels,

        LandelioLogo,
    }
}
