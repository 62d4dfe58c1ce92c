/*
 * Extends the console command contract with an ExecuteAsync overload that also receives a target
 * node name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JalveLor.Robotics.Commands;

/// <summary>
/// Provides access to <see cref="JalveLor.Robotics.Commands.NodeConsoleCommand"/>.
/// </summary>
public interface INodeConsoleCommand : IConsoleCommand
{
    /// <summary>
    /// Implementers supply this next to the inherited single-argument ExecuteAsync, because the
    /// interface keeps both.
    /// </summary>
    public Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments,
        string targetNodeName);
}
