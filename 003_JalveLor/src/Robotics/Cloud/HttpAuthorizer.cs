/*
 * Adds credential headers to an outgoing HttpRequestMessage. The API key and access token are
 * always added, and x-api-key only when it is set. The method is virtual, so a subclass can
 * override it.
 */
using System.Net.Http;
using JalveLor.Robotics.Cloud.Authentication;

namespace JalveLor.Robotics.Cloud
{
    public class HttpAuthorizer
    {
        public virtual void AddAuthorizationOptions(HttpRequestMessage httpRequestMessage, IUserCredentials userCredentials)
        {
            httpRequestMessage.Headers.Add("Ocp-Apim-Subscription-Key", userCredentials.ApiKey);
            httpRequestMessage.Headers.Add("token", userCredentials.AccessToken);

            if (userCredentials.XApiKey != null)
            {
                httpRequestMessage.Headers.Add("x-api-key", userCredentials.XApiKey);
            }
        }
    }
}
