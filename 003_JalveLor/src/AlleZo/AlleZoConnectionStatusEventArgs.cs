using System;
using JalveLor.Interfaces;

namespace JalveLor.AlleZo
{
    /// <summary>An extended version of the EventArgs class; contains counts of
    /// bytes sent and received at time of invocation.</summary>
    public class AlleZoConnectionStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Carries both the new and previous status, so handlers can react to particular
        /// transitions.
        /// </summary>
        public AlleZoConnectionStatusEventArgs (AlleZoConnectionStatus status, AlleZoConnectionStatus previousStatus, ISerialIO io)
        {
            PreviousStatus = previousStatus;
            Status = status;
            IO = io;
        }

        public ISerialIO IO { get; }

        public AlleZoConnectionStatus PreviousStatus { get; }

        public AlleZoConnectionStatus Status { get; }
    }
}
