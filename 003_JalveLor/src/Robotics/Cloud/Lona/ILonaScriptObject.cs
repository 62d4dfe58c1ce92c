using System.Threading.Tasks;

namespace JalveLor.Robotics.Cloud.Lona;

/// <summary>
/// Lona script object for communication with the cloud.
/// </summary>
public interface ILonaScriptObject
{
    /// <summary>
    /// Starts a Lona operation.
    /// </summary>
    /// <param name="dataPath">The data path, if any.</param>
    public Task<bool> StartLonaOperationAsync(string dataPath = null);

    /// <inheritdoc cref="StartLonaOperationAsync" />
    public bool StartLonaOperation(string dataPath = null);

    /// <summary>
    /// Waits for the result of Lona operation in-progress.
    ///
    /// Causes script termination with stopcode 11 if it reaches timeout.
    ///
    /// </summary>
    public Task<bool> WaitForLonaOperationAsync();
        
    /// <summary>
    /// Waits for the result of Lona operation in-progress.
    ///
    /// Causes script termination with stopcode 11 if it reaches timeout.
    ///
    /// </summary>
    public bool WaitForLonaOperation();
}
