/*
 * Radio kinds 0–3: None 0, Unknown 1, then Radio868 and Radio915.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum RadioType
    {
        None,
        Unknown,
        Radio868,
        Radio915
    }
}
