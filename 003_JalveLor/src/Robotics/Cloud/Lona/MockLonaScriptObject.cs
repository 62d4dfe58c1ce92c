/*
 * Implements ILonaScriptObject without doing any work: both operations report success at once
 * through already-completed tasks. The synchronous forms block on those tasks, which returns
 * immediately because they are already finished.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.Cloud.Lona
{
    public class MockLonaScriptObject : ILonaScriptObject
    {
        /// <summary>
        /// dataPath is ignored; the result is always true.
        /// </summary>
        public Task<bool> StartLonaOperationAsync(string dataPath = null)
        {
            return Task.FromResult(true);
        }

        #pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
        public bool StartLonaOperation(string dataPath = null)
        {
            return StartLonaOperationAsync(dataPath).GetAwaiter().GetResult();
        }
        #pragma warning restore VSTHRD002

        public Task<bool> WaitForLonaOperationAsync()
        {
            return Task.FromResult(true);
        }

        #pragma warning disable VSTHRD002 // Avoid problematic synchronous waits
        public bool WaitForLonaOperation()
        {
            return WaitForLonaOperationAsync().GetAwaiter().GetResult();
        }
        #pragma warning restore VSTHRD002
    }
}
