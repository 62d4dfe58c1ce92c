using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Most operations take a cancellation token; the nullable results use null for no connection.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// The file text and its status come back together in a FileResult.
        /// </summary>
        Task<FileResult> GetTextFromFile(string filePath, CancellationToken inputCancelToken);

        /// <summary>
        /// Is always forwarded to <see cref="IComException.Handle"/> on exception.
        /// </summary>
        /// <param name="inputCancelToken">Given cancellation token to request cancellation, 
        /// use <see cref="CancellationToken.None"/> to ignore.</param>
        /// <param name="progress">Optional progress reporting via <see cref="IProgress&lt;T&gt;"/>, ranges from 0-100</param>
        /// <returns></returns>
        Task<FileListResult> GetFileList(CancellationToken inputCancelToken, int volumeHandle = 0, string filter = null, IProgress<int> progress = null);

        /// <summary>
        /// Read and Write return a StreamResult rather than throwing for a missing file.
        /// </summary>
        Task<StreamResult> Read(string path, CancellationToken cancelToken);

        Task<StreamResult> Write(Stream stream, string path, CancellationToken cancelToken);

        /// <summary>
        /// Get available file systems.
        /// </summary>
        /// <returns><code>true if at least one file system exists, otherwise false. null on no connection.</code></returns>
        Task<bool?> GetIsAvailable();

        /// <summary>
        /// Null means no answer from the device; false means the operation was refused.
        /// </summary>
        Task<bool?> Remove(string path);

        Task<bool?> Rename(string oldPath, string newPath);

        Task<MowerFileSystemInfo> GetFileSystemInfo();
        /// <summary>
        /// Null means the count could not be read.
        /// </summary>
        Task<uint?> GetNumberOfFiles();
        /// <summary>
        /// Sets the directory used by later listings.
        /// </summary>
        Task<bool> SetFileListingPath(string path);
    }
}
