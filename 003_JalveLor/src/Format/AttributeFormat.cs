using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Dahomey.Cbor;
using Dahomey.Cbor.Serialization;
using System.Buffers;
using System.Buffers.Binary;
using NLog;
using Newtonsoft.Json.Converters;
using System.Resources;
using System.Dynamic;

namespace JalveLor.Format
{
}
