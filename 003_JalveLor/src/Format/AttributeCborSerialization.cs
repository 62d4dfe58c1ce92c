using Dahomey.Cbor;
using Dahomey.Cbor.Attributes;
using Dahomey.Cbor.ObjectModel;
using Dahomey.Cbor.Serialization;
using Dahomey.Cbor.Serialization.Converters;
using Dahomey.Cbor.Serialization.SerializationInfoProviders.Resolvers;
using Dahomey.Cbor.Serialization.Validation;
using NLog;

namespace JalveLor.Format
{
}
