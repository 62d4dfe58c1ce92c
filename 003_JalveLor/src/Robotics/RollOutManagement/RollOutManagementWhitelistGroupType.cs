namespace JalveLor.Robotics.RollOutManagement
{
    /// <summary>
    /// Defines the attribute by that a ralretra software bundle is forced to be installed.
    /// </summary>
    public enum RollOutManagementWhitelistGroupType
    {
        /// <summary>
        /// Whitelisted entry is represented by serial numbers.
        /// </summary>
        SerialNumber,

        /// <summary>
        /// Whitelisted entry is represented by product numbers.
        /// </summary>
        ProductNumber,

        /// <summary>
        /// Whitelisted entry is represented by a production date range.
        /// </summary>
        DateRange
    }
}
