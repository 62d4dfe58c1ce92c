#nullable enable
using System.Threading.Tasks;

namespace JalveLor.Robotics.Cloud.Lona;

/// <summary>
/// The Lona cloud file system to interact with the cloud.
/// </summary>
public interface IMowerCloudFileSystem
{
    /// <summary>
    /// Uploads a file to the cloud.
    /// The file will be uploaded to "CloudStorage/ExperimentalMow/LonaOutput/{serialNumber}/sub-folders[]"
    /// </summary>
    /// <param name="localPath">The local path of the file.</param>
    /// <param name="cloudSubFolders">The relative path to the local path of the file in the cloud.</param>
    public Task<bool> UploadFileAsync(string localPath, string? cloudSubFolders = null);

    /// <inheritdoc cref="UploadFileAsync(string,string?)" />
    public bool UploadFile(string localPath, string? cloudSubFolders = null);

    /// <summary>
    /// Uploads a file to a specific path in the cloud.
    /// The file will be uploaded to the given path in the "ExperimentalMow/LonaOutput/{serialNumber}" directory.
    /// </summary>
    /// <param name="localFilePath">The local path of the file.</param>
    /// <param name="cloudFilePath">The relative path to the local path of the file in the cloud.</param>
    public Task<bool> UploadFileToPathAsync(string localFilePath, string cloudFilePath);

    /// <inheritdoc cref="UploadFileToPathAsync" />
    public bool UploadFileToPath(string localFilePath, string cloudFilePath);

    /// <summary>
    /// Downloads a file from the cloud. File path in local storage must be absolute.
    /// </summary>
    /// <returns>True if operation was successfull else false.</returns>
    public Task<bool> DownloadFileAsync(string fileName, string outputFilePath,
        LonaContainerType container = LonaContainerType.LonaOutput);
    
    /// <inheritdoc cref="DownloadFileAsync" />
    public bool DownloadFile(string fileName, string outputFilePath,
        LonaContainerType container = LonaContainerType.LonaOutput);

    /// <summary>
    /// Lists files in the cloud path specified and container.
    /// Returns list of strings containing file names.
    /// </summary>
    public Task<List<string>> ListFilesAsync(string cloudFilePath, LonaContainerType container);

    /// <inheritdoc cref="ListFilesAsync" />
    public List<string> ListFiles(string cloudFilePath, LonaContainerType container);

    /// <summary>
    /// Uploads a file to a specific path in the mower cycle container in the cloud.
    /// The file will be uploaded to the given path in the "ExperimentalMow/MowerCycle/{serialNumber}" directory.
    /// </summary>
    /// <param name="localFilePath">The local path of the file.</param>
    /// <param name="cloudPath">
    ///     The cloud path where the file will be uploaded.
    ///     Set to NULL to use default path.
    /// </param>
    public Task<bool> UploadMowerCycleFileAsync(string localFilePath, string cloudPath);

    /// <inheritdoc cref="UploadMowerCycleFileAsync" />
    public bool UploadMowerCycleFile(string localFilePath, string cloudFilePath);

    /// <summary>
    /// Gets some file properties if file is found in cloud.
    /// For now return type is file name and file size.
    /// Returns null if file not in the cloud.
    /// </summary>
    public Task<CloudFileItem?> GetFilePropertiesAsync(string cloudFilePath,
        LonaContainerType container = LonaContainerType.LonaOutput);

    /// <inheritdoc cref="GetFilePropertiesAsync" />
    public CloudFileItem? GetFileProperties(string cloudFilePath,
        LonaContainerType container = LonaContainerType.LonaOutput);
}
