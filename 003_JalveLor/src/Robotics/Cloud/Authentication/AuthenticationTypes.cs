/*
 * Authentication modes, with Unknown declared last as value 2 rather than first.
 */
namespace JalveLor.Robotics.Cloud.Authentication
{
    public enum AuthenticationTypes
    {
        OAuth2,
        Direct,
        Unknown
    }
}
