/*
 * A second bare Exception subclass, so catch blocks can tell it apart from others only by its
 * type.
 */
using System;

namespace JalveLor.AlleZo
{
    internal class AlleZoConnectionTimeout : Exception
    {
        public AlleZoConnectionTimeout() { }
        public AlleZoConnectionTimeout(string message) : base(message) { }
        /// <summary>
        /// Passes the message and cause to the base, so the original error stays attached.
        /// </summary>
        public AlleZoConnectionTimeout(string message, Exception innerException) : base(message, innerException) { }

    }
}
