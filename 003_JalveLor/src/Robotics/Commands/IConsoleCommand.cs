namespace JalveLor.Robotics.Commands;

/// <summary>
/// Provides access to <see cref="JalveLor.Robotics.Commands.ConsoleCommand"/>.
/// </summary>
public interface IConsoleCommand
{
    /// <summary>
    /// Gets the console command names.
    /// Should contain one or more identifiers used to execute the command.
    /// </summary>
    public List<string> Name { get; }

    /// <summary>
    /// Gets the description of the command.
    /// </summary>
    public string Description { get; }

    /// <summary>
    /// Returns a value indicating whether the command requires an open device.
    /// Commands that return false should override <see cref="ExecuteAsync(List{ConsoleCommandArg})"/> to support use without a device.
    /// </summary>
    public bool RequiresOpenDevice { get; }
        
    /// <summary>
    /// The command execution process is:
    /// Format the arguments into a usable struct. Format here if possible because it enables the commands to be run in non-quiet mode
    /// and the user receives a response to his command execution.
    ///
    /// Build the request object.
    /// Execute the command.
    /// Wait for the device's response
    /// Parse the data.
    ///
    /// If the request or the response format is JSON, this can be done by hand or with JsonConvert.
    /// The payload will complain about the erroneous data and give inner exceptions.
    /// Return the resulting class in the result.
    /// </summary>
    public Task<CommandExecutionResult> ExecuteAsync(List<ConsoleCommandArg> arguments);
}
