using System;
using JalveLor.AlleZo;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// Auto-detect connected constantly checks if a connection is still open by sending
    /// a RALRETRA command that requests a response even when the value should be retained.
    ///
    /// If no response is received, the connection is assumed to have been lost, and
    /// auto detect will try to reconnect.
    /// </summary>
    public interface IAutoDetectConnected
    {
        /// <summary>
        /// Auto-detect can be turned off or on during runtime. It is also possible to
        /// set it using other interfaces, such as IAlleZo or either of the
        /// implementations used by the device you are using.
        /// </summary>
        bool Enabled { get; set; }

        /// <summary>
        /// This can be used to suppress log entries and win forms.
        /// </summary>
        bool Silent { get; set; }

        /// <summary>
        /// Raised with the new enabled state whenever auto-detect is switched on or off.
        /// </summary>
        event EventHandler<bool> AutoDetectChanged;

        void Close();

        /// <summary>
        /// Allows you to enable or disable the connected watch.
        /// </summary>
        /// <param name="enabled">Connected watch active or not</param>
        /// <param name="silent">Disables logging and message boxes during reconnect</param>
        void SetEnabled(bool enabled, bool silent);

        /// <summary>
        /// Starts the connection watch loop, which sends requests and reconnects when no response
        /// comes back.
        /// </summary>
        void Run();
    }
}
