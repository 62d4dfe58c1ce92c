using System.Runtime.CompilerServices;

namespace Robotics.Tests;

// The test classes run device conversations side by side, and the library waits for many replies
// synchronously on pool threads (Send, Open, the script runner). With only one pool thread a core,
// a reply could wait for the pool to grow until its timeout had passed; enough ready threads keep
// the conversations from starving one another.
internal static class ThreadPoolSetup
{
    [ModuleInitializer]
    internal static void RaiseMinimumThreads()
    {
        ThreadPool.GetMinThreads(out var workers, out var completionPorts);
        ThreadPool.SetMinThreads(Math.Max(workers, 32), Math.Max(completionPorts, 32));
    }
}
