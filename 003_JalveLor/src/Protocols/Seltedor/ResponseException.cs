using System;

namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// Raised when a received frame is a refusal (NAK) rather than a response.
    /// </summary>
    public class ResponseException : Exception
    {
        public ResponseException(string message) : base(message)
        {
        }
    }
}
