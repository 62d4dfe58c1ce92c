using Dahomey.Cbor;
using Dahomey.Cbor.ObjectModel;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;
using Dahomey.Cbor.Serialization.Converters.Mappings;
using Dahomey.Cbor.Serialization.Converters.Mappings.Resolvers;
using Dahomey.Cbor.Serialization.SerializationInfoProviders;
using Dahomey.Cbor.Serialization.SerializationInfoProviders.Resolvers;
using Dahomey.Cbor.Serialization.Validation;

namespace JalveLor.Format
{
}
