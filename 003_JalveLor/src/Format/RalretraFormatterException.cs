using JalveLor.Exceptions;

namespace JalveLor.Format
{
    /// <summary>
    /// Provides custom exception to be thrown by the RALRETRA Formatter during its RALRETRA Message formatting attempts.
    /// Base class provides the functionality to handle the exceptions.
    /// </summary>
    public class RalretraFormatterException : JalveLorException
    {
        /// <summary>
        /// Constructor for general purpose class. The information loaded in context-based constructors.
        /// </summary>
        /// <param name="message"> Error description.</param>
        public RalretraFormatterException(string message) : base(message)
        {
        }
    }
}
