/*
 * Adapts a full parser to the minimal parser interface by forwarding model loading and returning
 * the parser's loaded model, keeping no state of its own.
 */
using System.Threading;
using System.Threading.Tasks;

using JalveLor.Robotics.MowerInterface;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics
{
    internal class PassThroughMinimalParser : IMinimalParser
    {
        private readonly IParser _parser;

        public PassThroughMinimalParser(IParser parser)
        {
            _parser = parser;
        }

        public Task<RalretraModel> LoadModelAsync(string version, CancellationToken cancellationToken = default)
        {
            return _parser.LoadModelAsync(version, cancellationToken);
        }

        public RalretraModel GetLoadedModel()
        {
            return _parser.LoadedModel;
        }
    }
}
