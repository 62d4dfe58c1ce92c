using System;

namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// Carried by INotifyProtocolPropertyChanged.ProtocolPropertyChanged, which nothing raises.
    /// </summary>
    [Obsolete("Obsolete because it is unused in JalveLor")]
    public class NotifyProtocolPropertyChangedEventArgs : EventArgs
    {
    }
}
