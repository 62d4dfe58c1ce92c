using System.Threading.Tasks;

namespace JalveLor.Net
{
    /// <summary>
    /// Interface for handling a storage of blobs in a cloud environment. Provides methods for uploading,
    /// downloading and managing blobs (files).
    /// </summary>
    public interface IBlobStorage
    {
        /// <summary>
        /// Retrieve the container with the given name
        /// </summary>
        /// <param name="name">The desired container.</param>
        /// <param name="cancel">A cancellation token for cancellation of the task.</param>
        /// <returns>IBlobContainer if existing, Otherwise the method call will fail with a Non-Success StatusCode</returns>
        Task<IBlobContainer> GetContainerAsync(string name, System.Threading.CancellationToken cancel);
    }
}
