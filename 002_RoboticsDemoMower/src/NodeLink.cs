using Robotics.DemoMower.Models;

namespace Robotics.DemoMower;

/// <summary>
/// A client's link to one node, with the login level reached on it. A level is first requested and
/// takes effect only when applied, as after a challenge response.
/// </summary>
public class NodeLink
{
    private LoginLevel? _requestedLoginLevel;

    public NodeLink(uint linkId, NodeModel node)
    {
        LinkId = linkId;
        Node = node;
    }

    public uint LinkId { get; }
    public NodeModel Node { get; }
    public LoginLevel LoginLevel { get; private set; } = LoginLevel.None;

    public void RequestLoginLevel(LoginLevel loginLevel)
    {
        _requestedLoginLevel = loginLevel;
    }

    /// <summary>
    /// Returns false when no level was requested since the last apply.
    /// </summary>
    public bool ApplyRequestedLoginLevel()
    {
        if (_requestedLoginLevel is not { } requested)
        {
            return false;
        }

        LoginLevel = requested;
        _requestedLoginLevel = null;
        return true;
    }

    public override string ToString() => $"Link {LinkId} to {Node.ToShortString()} at login level {LoginLevel}";
}
