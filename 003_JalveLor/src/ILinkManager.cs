/*
 * Link contract marked Obsolete: Enabled and ActiveLink properties, with StateChanged (bool) and
 * LinkChanged (int) events.
 */
using System;

namespace JalveLor
{
    [Obsolete("This interface is unused and will be removed")]
    public interface ILinkManager
    {
        event EventHandler<bool> StateChanged;
        event EventHandler<int> LinkChanged;
        bool Enabled { get; set; }
        int ActiveLink { get; set; }
    }
}
