/*
 * Supplies the base creator with the name "Hacs", builds HacsProtocol instances around a given
 * parser, and returns no device query object from CreateQueryable.
 */
using JalveLor.Interfaces;
using JalveLor.Protocols.Creators;
using JalveLor.Statistics;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Protocols.HacsProtocol
{
    public sealed class HacsProtocolCreator : ProtocolCreator
    {
        public HacsProtocolCreator() : base("Hacs")
        {
        }

        public override IProtocol Create(IParser parser)
        {
            if (parser == null) throw new ArgumentNullException(nameof(parser));

            return new HacsProtocol(parser);
        }

        public override IDeviceQuery? CreateQueryable(IProtocol protocol, IAlleZo device)
        {
            // Not implemented here.
            return null;
        }
    }
}
