using System.Net;
using JalveLor.Exceptions;

namespace JalveLor.Robotics.Cloud.SecureConfig;

/// <summary>
/// A secure config call answered with a failure status; the message is the response body.
/// </summary>
public class SecureConfigHttpException : JalveLorException
{
    public SecureConfigHttpException(HttpStatusCode statusCode, string errorMessage) : base(errorMessage)
    {
        StatusCode = statusCode;
    }

    public HttpStatusCode StatusCode { get; }
}
