/*
 * Explicit light indices 0–5: right white and orange, left white and orange, then tail red and
 * orange.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum HeadLightIndex
    {
        RightHeadlightWhite = 0,

        RightHeadlightOrange = 1,

        LeftHeadlightWhite = 2,

        LeftHeadlightOrange = 3,

        TailLightRed = 4,

        TailLightOrange = 5
    }
}
