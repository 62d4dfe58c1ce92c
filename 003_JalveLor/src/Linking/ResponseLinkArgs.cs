/*
 * An OK response that also carries the numeric id of a link.
 */
using JalveLor.Interfaces;

namespace JalveLor.Linking;

public class ResponseLinkArgs : ResponseOkArgs
{
    public ResponseLinkArgs(uint linkId)
    {
        LinkId = linkId;
    }

    public uint LinkId { get; }
}
