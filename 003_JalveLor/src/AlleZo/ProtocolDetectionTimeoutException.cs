using JalveLor.Exceptions;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// Raised when the device did not answer the question that tells which protocol it speaks.
    /// </summary>
    public class ProtocolDetectionTimeoutException : JalveLorException
    {
        public ProtocolDetectionTimeoutException(string msg) : base(msg)
        {
        }
    }
}
