/*
 * Read-only credential values: an access token and two API key strings.
 */
namespace JalveLor.Robotics.Cloud.Authentication
{
    public interface IUserCredentials
    {
        string AccessToken { get; }
        string ApiKey { get; }
        string XApiKey { get; }
    }
}
