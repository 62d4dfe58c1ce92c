/*
 * Environments valued 0–3; Unknown is 0 and the default.
 */
namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    public enum FotaBackendEnvironment
    {
        Unknown,
        Live,
        Test,
        Development
    }
}
