/*
 * Three authentication provider choices, numbered 0 to 2 in declared order.
 */
namespace JalveLor.Robotics.Cloud.Authentication
{
    public enum AuthenticationProviders
    {
        Office365,
        TimTam,
        OpenId
    }
}
