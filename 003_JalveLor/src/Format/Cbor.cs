using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dahomey.Cbor.ObjectModel;
using JalveLor.RalretraParser;

namespace JalveLor.Format
{
    /// <summary>
    /// Reads CBOR reference files: the package versions and the node list, and optionally the
    /// event samples (their common fields; values are left for the caller).
    /// </summary>
    public static class CborFileManager
    {
        public static async Task<RalretraReferenceData> ParseFileAsync(Stream stream, IParser parser, bool includeSamples, CancellationToken cancellationToken = default)
        {
            using var buffer = new MemoryStream();
            await stream.CopyToAsync(buffer, cancellationToken);
            var cborObject = Dahomey.Cbor.Cbor.Deserialize<CborObject>(buffer.ToArray());

            var referenceData = RalretraReferenceData.CreateBaseObject(cborObject);
            if (includeSamples && cborObject.TryGetValue("events", out var events))
            {
                referenceData.Data = ((CborArray)events).Cast<CborObject>()
                    .Select(e => RalretraSampleItem.CreateBaseObject(RalretraSampleType.Event, e))
                    .ToList();
            }

            return referenceData;
        }
    }
}
