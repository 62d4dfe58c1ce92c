/*
 * Protocol-specific side of linking: builders that return command strings (connect, set payload
 * type, get node name, get version string, discover) paired with decoders that read a
 * RalretraElement reply into a payload type, node name or model version.
 */
using System;
using JalveLor.RalretraParser;

namespace JalveLor.Linking
{
    public interface ILinkable
    {
        bool IsDiscoverable { set; get; }

        int DiscoverTimeout { get; }
        LinkDescriptor Root { get; }
        Func<RalretraElement, NodeDescriptor> DiscoverNodeFilter { get; }

        /// <summary>
        /// Disconnect takes the link id as int, while the command builders below take it as uint.
        /// </summary>
        void Disconnect(int linkId);

        string ConnectCommand(uint linkId, NodeDescriptor descriptor);

        string SetPayloadTypeCommand();

        int DecodePayloadType(RalretraElement element);

        string GetNodeNameCommand(uint linkId, NodeDescriptor descriptor);

        string GetNodeName(RalretraElement element);

        string GetVersionStringCommand(uint linkId, NodeDescriptor descriptor);

        string GetModelVersion(RalretraElement element);

        string GetDefaultModelVersion();

        string DiscoverCommand(INode rootNode);
    }

    /// <summary>
    /// Extends a connect filter with its own DiscoverTimeout, separate from
    /// ILinkable.DiscoverTimeout.
    /// </summary>
    public interface IMultipleDiscoversFilter : INodeConnectFilter
    {
        int DiscoverTimeout { get; }
    }
}
