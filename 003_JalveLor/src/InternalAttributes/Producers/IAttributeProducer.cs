/*
 * Two internal async contracts: a producer receives the attributes already gathered and returns
 * more, and a setter reports its outcome as a bool; both take an optional cancellation token.
 */
using System.Collections.Generic;
using System.Reflection.PortableExecutable;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.RalretraParser;

namespace JalveLor.InternalAttributes.Producers
{
    internal interface IAttributeProducer
    {
        public Task<IEnumerable<RalretraAttribute>> ProduceAttributesAsync(IEnumerable<RalretraAttribute> existingResults, CancellationToken cancellationToken = default);
    }

    internal interface IAttributeSetter
    {
        public Task<bool> SetAttributesAsync(CancellationToken cancellationToken = default);
    }
}
