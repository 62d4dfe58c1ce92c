namespace JalveLor.Robotics.Diagnostics;

/// <summary>
/// Ok and Unavailable rank below Warning, and Error outweighs Warning when results are combined.
/// </summary>
public enum DiagnosticSeverity
{
    Ok,
    Unavailable,

    /// <summary>
    /// A less severe diagnostic outcome, overweighted by <see cref="Error"/>.
    /// </summary>
    Warning,

    /// <summary>
    /// The most severe diagnostic code, overweighing <see cref="Warning"/>.
    /// Will not necessarily cause Test failure on its own.
    /// </summary>
    Error,
}
