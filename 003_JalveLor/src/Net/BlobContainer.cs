/*
 * Upload type that cannot be used: the error-level Obsolete attribute makes any reference a
 * compile error, and UploadAsync always throws InvalidOperationException.
 */
using System.IO;
using System.Threading.Tasks;

namespace JalveLor.Net
{
    [System.Obsolete("This class previously made use of a deprecated NuGet-package, which has been removed from JalveLor", true)]
    public class BlobContainer : IBlobContainer
    {
        public Task<System.Uri> UploadAsync(string name, Stream content)
        {
            throw new System.InvalidOperationException();
        }
    }
}
