/*
 * Storage type that cannot be used: the error-level Obsolete attribute makes any reference a
 * compile error, and GetContainerAsync always throws InvalidOperationException.
 */
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Net
{
    [System.Obsolete("This class previously made use of a deprecated NuGet-package, which has been removed from JalveLor", true)]
    public class BlobStorage : IBlobStorage
    {
        public Task<IBlobContainer> GetContainerAsync(string name, CancellationToken cancel)
        {
            throw new System.InvalidOperationException();
        }
    }
}
