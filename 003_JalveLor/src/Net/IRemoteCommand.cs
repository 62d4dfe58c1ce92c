using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace JalveLor.Net
{
    /// <summary>
    /// Interface that supports remote http calls with a JToken argument and response.
    /// </summary>
    public interface IRemoteCommand
    {
        /// <summary>
        /// Execute the remote command
        /// </summary>
        /// <param name="request">The json request.</param>
        /// <param name="cancel">A cancellation token for asynchronous task.</param>
        Task<JToken> ExecuteAsync(JToken request, System.Threading.CancellationToken cancel);
    }
}
