/*
 * Creates RalretraJsonProtocol instances and passes the base creator ProtocolName, the same text
 * the protocol's Name() returns; CreateQueryable throws NotImplementedException, so no device
 * query object is ever produced.
 */
using JalveLor.Interfaces;
using JalveLor.Protocols.Creators;
using JalveLor.Statistics;

namespace JalveLor.Protocols.JsonProtocol
{
    public class RalretraJsonProtocolCreator : ProtocolCreator
    {
        public RalretraJsonProtocolCreator() : base(RalretraJsonProtocol.ProtocolName)
        {
        }

        public override IProtocol Create(RalretraParser.IParser parser)
        {
            return new RalretraJsonProtocol(parser);
        }

        public override IDeviceQuery CreateQueryable(IProtocol protocol, AlleZo.IAlleZo device)
        {
            throw new NotImplementedException();
        }
    }
}
