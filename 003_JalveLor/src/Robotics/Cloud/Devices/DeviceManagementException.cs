/*
 * Exceptions for device management API failures that keep the HTTP status code alongside the
 * message; the invalid-record subtype also carries the related JSON text.
 */
using System.Net;

namespace JalveLor.Robotics.Cloud.Devices
{
    /// <summary>
    /// Thrown when uploading or generic error concerning the DeviceManagement API
    /// </summary>
    public class DeviceManagementException : System.Exception
    {
        /// <summary>
        /// The reason phrase becomes the exception's Message.
        /// </summary>
        public DeviceManagementException(HttpStatusCode statusCode, string reasonPhrase) : base(reasonPhrase)
        {
            this.StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }

    public class DeviceManagementInvalidRecordException : DeviceManagementException
    {
        public DeviceManagementInvalidRecordException(
            HttpStatusCode statusCode,
            string reason,
            string relatedJson) : base(statusCode, reason)
        {
            // Stored as given, so it may be null.
            this.RelatedJsonString = relatedJson;
        }

        public string RelatedJsonString { get; }
    }
}
