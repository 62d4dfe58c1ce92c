/*
 * Test upload that ignores the stream and completes at once with the name parsed as a Uri.
 */
using System.IO;
using System.Threading.Tasks;

namespace JalveLor.Net
{
    public class MockBlobContainer : IBlobContainer
    {
        public Task<System.Uri> UploadAsync(string name, Stream content)
        {
            return Task.FromResult(new System.Uri(name));
        }
    }
}
