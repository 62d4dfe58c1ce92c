using System;
using JalveLor.Interfaces;

namespace JalveLor.AlleZo
{
    /// <summary>An extended version of the EventArgs class; contains
    /// the device's newly loaded protocol.</summary>
    public class AlleZoProtocolChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Raised with the protocol the device has just loaded and the serial IO it belongs to.
        /// </summary>
        public AlleZoProtocolChangedEventArgs (IProtocol protocol, ISerialIO io)
        {
            Protocol = protocol;
            IO = io;
        }

        public IProtocol Protocol { get; }

        public ISerialIO IO { get; }
    }
}
