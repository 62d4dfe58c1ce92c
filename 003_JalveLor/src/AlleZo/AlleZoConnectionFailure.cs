/*
 * Internal exception type that adds no state or behavior beyond Exception.
 */
using System;

namespace JalveLor.AlleZo
{
    internal class AlleZoConnectionFailure : Exception
    {
        public AlleZoConnectionFailure() { }
        public AlleZoConnectionFailure(string message) : base(message) { }
        /// <summary>
        /// Keeps the underlying exception as InnerException so callers can still see the cause.
        /// </summary>
        public AlleZoConnectionFailure(string message, Exception innerException) : base(message, innerException) { }
    }
}
