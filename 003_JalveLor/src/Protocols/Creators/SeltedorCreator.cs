using JalveLor.RalretraParser;
using JalveLor.Statistics;
using JalveLor.AlleZo;
using JalveLor.Interfaces;
using JalveLor.Protocols.Seltedor;

namespace JalveLor.Protocols.Creators
{
    /// <summary>
    /// Creates the current mower protocol handler, registered under the name "Seltedor".
    /// </summary>
    public class SeltedorCreator : ProtocolCreator
    {
        /// <summary>
        /// Shared query object, handed out unchanged for every protocol and device passed to
        /// CreateQueryable.
        /// </summary>
        public IDeviceQuery DeviceQuery { get; set; }

        /// <summary>
        /// The query is stored as given. A null argument is kept and later returned from
        /// CreateQueryable.
        /// </summary>
        public SeltedorCreator(IDeviceQuery queryable = null) : base("Seltedor")
        {
            DeviceQuery = queryable;
        }

        /// <summary>
        /// Each call builds a new SeltedorProxy around the given parser. Nothing is cached between
        /// calls.
        /// </summary>
        public override IProtocol Create(IParser parser)
        {
            return new SeltedorProxy(parser);
        }

        /// <summary>
        /// Both arguments are ignored. The same DeviceQuery instance set in the constructor or
        /// through the property is always returned.
        /// </summary>
        public override IDeviceQuery CreateQueryable(IProtocol protocol, IAlleZo device)
        {
            return DeviceQuery;
        }
    }

    /// <summary>
    /// Creates the legacy mower handler, registered under the name "Seltedor Legacy". It has no
    /// device query.
    /// </summary>
    public class SeltedorLegacyCreator : ProtocolCreator
    {


        /// <summary>
        /// Takes no query, because CreateQueryable never provides one for this protocol.
        /// </summary>
        public SeltedorLegacyCreator() : base("Seltedor Legacy")
        {
        }

        /// <summary>
        /// Each call builds a new SelteDor around the given parser.
        /// </summary>
        public override IProtocol Create(IParser parser)
        {
            return new SelteDor(parser);
        }

        /// <summary>
        /// Always returns null, so callers must handle a missing query for legacy devices.
        /// </summary>
        public override IDeviceQuery CreateQueryable(IProtocol protocol, IAlleZo device)
        {
            return null;
        }
    }

    /// <summary>
    /// Creates the linked mower handler, registered under the name "Seltedor Linked".
    /// </summary>
    public class SeltedorLinkedCreator : ProtocolCreator
    {
        /// <summary>
        /// Shared query object, returned for every protocol and device, as in SeltedorCreator.
        /// </summary>
        public IDeviceQuery DeviceQuery { get; set; }

        /// <summary>
        /// The query is stored as given. Null is kept and later returned from CreateQueryable.
        /// </summary>
        public SeltedorLinkedCreator(IDeviceQuery queryable) : base("Seltedor Linked")
        {
            DeviceQuery = queryable;
        }

        /// <summary>
        /// Each call builds a new SeltedorLinked around the given parser.
        /// </summary>
        public override IProtocol Create(IParser parser)
        {
            return new SeltedorLinked(parser);
        }

        /// <summary>
        /// The protocol and device arguments are ignored. The stored DeviceQuery is always
        /// returned.
        /// </summary>
        public override IDeviceQuery CreateQueryable(IProtocol protocol, IAlleZo device)
        {
            return DeviceQuery;
        }
    }
}
