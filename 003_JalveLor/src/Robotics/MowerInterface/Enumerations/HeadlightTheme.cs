/*
 * Three themes valued 0–2; HeadlightsWhiteAndRed is the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum HeadlightTheme
    {
        HeadlightsWhiteAndRed,

        HeadlightsSolidOrange,

        HeadlightsFlashingOrange
    }
}
