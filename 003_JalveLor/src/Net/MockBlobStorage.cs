/*
 * Test storage that ignores the name and token and completes with a new MockBlobContainer on each
 * call.
 */
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Net
{
    public class MockBlobStorage : IBlobStorage
    {
        public Task<IBlobContainer> GetContainerAsync(string name, CancellationToken cancel)
        {
            return Task.FromResult<IBlobContainer>(new MockBlobContainer());
        }
    }
}
