/*
 * Pairs a recording's CBOR object with its parsed responses. The constructor rejects nulls, copies
 * the responses into a list and deletes key "a" from the caller's object, so the responses are
 * held only here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dahomey.Cbor.ObjectModel;

namespace JalveLor.AlleZo.EmbeddedConfig;

class DynamicRecording
{
    public DynamicRecording(CborObject underlyingCborRecording , IEnumerable<DynamicResponse> dynamicResponses)
    {
        UnderlyingCborObject = underlyingCborRecording ?? throw new ArgumentNullException(nameof(underlyingCborRecording));
        this.Responses = dynamicResponses?.ToList() ?? throw new ArgumentNullException(nameof(dynamicResponses));
        UnderlyingCborObject.Remove("a");
    }

    public CborObject UnderlyingCborObject { get; }

    public IReadOnlyCollection<DynamicResponse> Responses { get; }
}
