/*
 * Interface marked Obsolete that declares one ProtocolPropertyChanged event with its own event
 * args type.
 */
using System;

namespace JalveLor.Protocols.Seltedor
{
    [Obsolete("Obsolete because it is unused in JalveLor")]
    public interface INotifyProtocolPropertyChanged
    {
        event EventHandler<NotifyProtocolPropertyChangedEventArgs> ProtocolPropertyChanged;
    }
}
