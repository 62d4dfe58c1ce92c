/*
 * Fixed ILinkManager that always reports disabled and link 0, ignores enabling, and rejects every
 * link change with an exception.
 */
using System;

namespace JalveLor;

[Obsolete("This class is unused and will be removed")]
public class DefaultLinkManager : ILinkManager
{
    public bool Enabled
    {
        get { return false; }
        set { }
    }

    public int ActiveLink
    {
        get { return 0; }
        set { throw new ArgumentOutOfRangeException(); }
    }

    public event EventHandler<bool> StateChanged;
    public event EventHandler<int> LinkChanged;
}
