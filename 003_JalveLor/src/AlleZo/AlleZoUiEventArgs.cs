using System;

namespace JalveLor.AlleZo
{
    /// <summary>An extended version of the EventArgs class; contains all GUI-level events.</summary>
    public abstract class AlleZoUiEventArgs : EventArgs
    {
        /// <summary>
        /// The internal constructor means only this assembly can derive UI event types.
        /// </summary>
        internal AlleZoUiEventArgs ()
        {
        }
    }
}
