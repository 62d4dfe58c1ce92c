namespace JalveLor.AlleZo.EmbeddedConfig
{
    /// <summary>
    /// An enum used by DataCollector to determine the outcome of an export or log attempt.
    /// </summary>
    public enum DataCollectorOutputStatus
    {
        /// <summary>
        /// Ok means success, while the other values say why an export or log attempt failed.
        /// </summary>
        Ok,
        UnknownError,
        FileNotFound,
        /// <summary>
        /// Returned when the headers of an existing output file do not match the data being
        /// written.
        /// </summary>
        MismatchingHeaders
    }
}
