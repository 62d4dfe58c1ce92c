namespace JalveLor.Robotics.Cloud.Fota.Models;

public enum MetaStatus
{
    /// <summary>
    /// Indicating that not yet considered or determined, for example if status is incomplete for whatever reason then <see cref="MetaStatus.None"/> 
    /// will be set indicating that meaning it might have been success or fail, don't know this is a normal process,
    /// <see cref="MetaStatus.None"/> will be set in the JSON record so it can be evaluated when it is uploaded.
    /// </summary>
    None,

    /// <summary>
    /// Represents the state where there is no bundle associated with the session.
    /// </summary>
    NoBundle,

    /// <summary>
    /// No bundle was associated with the session, and an error was reported.
    /// </summary>
    NoBundleWithError,

    /// <summary>
    /// The session status could not be fully determined.
    /// </summary>
    Incomplete,
    Ignore
}
