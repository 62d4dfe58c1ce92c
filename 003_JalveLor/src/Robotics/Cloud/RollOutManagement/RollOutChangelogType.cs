namespace JalveLor.Robotics.Cloud.RollOutManagement;

/// <summary>
/// Enumeration for <see cref="JalveLor.Robotics.Cloud.RollOutManagement.Models.RollOutChangelogRecord">Cloud Roll-Out changelog record</see> type.
/// </summary>
public enum RollOutChangelogType
{
    /// <summary>
    /// Indicates a group was created.
    /// </summary>
    GroupCreated = 0,

    /// <summary>
    /// Indicates that a group was updated.
    /// </summary>
    GroupUpdated,

    /// <summary>
    /// Indicates that a group was deleted.
    /// </summary>
    GroupDeleted,

    /// <summary>
    /// Indicates that a base branch was created.
    /// </summary>
    BaseBranchCreated,

    /// <summary>
    /// Indicates that a base branch was updated.
    /// </summary>
    BaseBranchUpdated,

    /// <summary>
    /// Indicates that a base branch was deleted.
    /// </summary>
    BaseBranchDeleted
}
