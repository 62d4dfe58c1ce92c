/*
 * Explicit values 0–3; Disabled is 0 and therefore the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum EposServiceState
    {
        Disabled = 0,

        Inactive = 1,

        WantsCorrectionData = 2,

        WantsAssistData = 3
    }
}
