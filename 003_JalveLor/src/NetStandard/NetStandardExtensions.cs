/*
 * Adds cancellation-taking overloads of the HttpContent read methods. They ignore the token and
 * call the parameterless versions, so these reads are not cancelled by it.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.NetStandard
{
    public static class NetStandardExtensions
    {
        public static Task<Stream> ReadAsStreamAsync(this HttpContent httpContent, CancellationToken cancellationToken)
        {
            return httpContent.ReadAsStreamAsync();
        }
        
        public static Task<string> ReadAsStringAsync(this HttpContent httpContent, CancellationToken cancellationToken)
        {
            return httpContent.ReadAsStringAsync();
        }
    }
}
