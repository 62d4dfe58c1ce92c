using JalveLor.Statistics;

namespace JalveLor.Robotics.Cloud.Devices;

/// <summary>
/// An interface to store worker UUP entries in AM data storage service.
/// </summary>
public interface IEntryWriter
{
    /// <summary>
    /// The runtime type of the entries this writer handles.
    /// </summary>
    Type Type { get; }

    /// <summary>
    /// Parses the UUP input file.
    /// </summary>
    /// <param name="body">The UUP data, as plaintext.</param>
    IResourceContainer Parse(string body);

    /// <summary>
    /// Sends an entry to mower cloud.
    /// </summary>
    /// <param name="container">The JSON envelope, with mutations.</param>
    /// <param name="cancel">The cancellation token.</param>
    Task SendAsync(IResourceContainer container, CancellationToken cancel);
}
