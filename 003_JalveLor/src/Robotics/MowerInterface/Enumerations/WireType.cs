/*
 * Wire kinds 0–4: Boundary 0, Guide1 to Guide3 1–3, Direct 4.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum WireType
    {
        Boundary,
        Guide1,
        Guide2,
        Guide3,
        Direct
    }
}
