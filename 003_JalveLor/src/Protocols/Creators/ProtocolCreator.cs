/*
 * Named abstract factory: subclasses build an IProtocol from an IParser, then may pair it with an
 * optional device as an IDeviceQuery, or return null.
 */
using JalveLor.Interfaces;
using JalveLor.Statistics;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.Protocols.Creators
{
    public abstract class ProtocolCreator
    {
        public abstract IProtocol Create(IParser parser);
        public abstract IDeviceQuery? CreateQueryable(IProtocol protocol, IAlleZo? device);
        
        protected ProtocolCreator(string name)
        {
            this.Name = name;
        }
        
        /// <summary>
        /// Set by the constructor; the private setter keeps subclasses and callers from changing
        /// it.
        /// </summary>
        public string Name { get; private set; }
    }
}
