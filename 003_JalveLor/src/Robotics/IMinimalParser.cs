/*
 * Loads a model by version string, asynchronously and with optional cancellation, and separately
 * returns an already loaded model through GetLoadedModel.
 */
using System.IO.Compression;
using System.Threading.Tasks;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics
{
    public interface IMinimalParser
    {
        Task<JalveLor.RalretraParser.RalretraModel> LoadModelAsync(string version, System.Threading.CancellationToken cancellationToken = default);

        JalveLor.RalretraParser.RalretraModel GetLoadedModel();
    }
}
