namespace JalveLor.Robotics.Cloud.MowerClones
{
    /// <summary>
    /// The name of the different structured clone groups.
    /// </summary>
    public enum CloneGroupType
    {
        /// <summary>
        /// The certified structured clone group name.
        /// </summary>
        Certified,

        /// <summary>
        /// The restore point structured clone group name.
        /// </summary>
        RestorePoint,

        /// <summary>
        /// Not a certified clone group. Not a restore point.
        /// This is a calculated clone group, updated regularly when new sites are imported.
        /// </summary>
        CalculatedCloneGroup
    }
}
