/*
 * Pairs one response's CBOR object with its RALRETRA attributes. Both arguments must be non-null.
 * The attributes are copied into a new list, so later changes to the passed sequence do not show
 * here, while the CBOR object is the caller's own instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dahomey.Cbor.ObjectModel;
using JalveLor.RalretraParser;

namespace JalveLor.AlleZo.EmbeddedConfig;

class DynamicResponse
{
    public DynamicResponse(IEnumerable<RalretraAttribute> ralretraAttributes, CborObject underlyingCborObject)
    {
        UnderlyingCborObject = underlyingCborObject ?? throw new ArgumentNullException(nameof(underlyingCborObject));
        RalretraAttributes = ralretraAttributes?.ToList() ?? throw new ArgumentNullException(nameof(ralretraAttributes));
        // Removes key "a" from the caller's CBOR object; the attributes are kept in RalretraAttributes
        // instead.
        UnderlyingCborObject.Remove("a");
    }

    public IReadOnlyCollection<RalretraAttribute> RalretraAttributes { get; }

    public CborObject UnderlyingCborObject { get; }
}
