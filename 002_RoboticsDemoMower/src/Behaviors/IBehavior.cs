namespace Robotics.DemoMower.Behaviors;

/// <summary>
/// A run lasts until the behavior completes or the token is cancelled. The token defaults to none.
/// </summary>
public interface IBehavior
{
    /// <summary>
    /// Executes the behavior on the provided mower
    /// </summary>
    Task ExecuteAsync(DemoMower demoMower, CancellationToken cancellationToken = default);
}
