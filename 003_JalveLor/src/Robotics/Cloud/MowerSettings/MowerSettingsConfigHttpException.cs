using System;
using System.Net;

namespace JalveLor.Robotics.Cloud.MowerSettings
{
    /// <summary>
    /// Exception that occurs when the MowerSettingsConfig service has error messages from its http requests.
    /// </summary>
    public class MowerSettingsConfigHttpException : Exception
    {
        /// <summary>
        /// The response body becomes Message, so callers get both the server's text and the status
        /// code.
        /// </summary>
        public MowerSettingsConfigHttpException(HttpStatusCode statusCode, string errorMessage) : base(errorMessage)
        {
            StatusCode = statusCode;
        }

        /// <summary>
        /// StatusCode returned from the http request.
        /// </summary>
        public HttpStatusCode StatusCode { get; }
    }
}
