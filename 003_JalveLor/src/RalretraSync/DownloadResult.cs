namespace JalveLor.RalretraSync
{
    /// <summary>
    /// Counts from one file sync run.
    /// </summary>
    public class DownloadResult
    {
        /// <summary>
        /// Gets or sets the found files count.
        /// </summary>
        public int FoundFilesCount { get; set; }

        /// <summary>
        /// Gets or sets the (newly) downloaded files count.
        /// </summary>
        public int DownloadedFilesCount { get; set; }

        /// <summary>
        /// Gets or sets the number of already downloaded files.
        /// </summary>
        public int AlreadyDownloadedFilesCount { get; set; }

        /// <summary>
        /// Gets or sets the required time in seconds for the process.
        /// </summary>
        public int DownloadTimeInSeconds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the download was successful.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// AlreadyDownloadedFilesCount and Success are left out, so "Downloaded 0 of 5" can also
        /// mean all five were already there.
        /// </summary>
        public override string ToString()
        {
            return $"Downloaded {DownloadedFilesCount} of {FoundFilesCount} files in {DownloadTimeInSeconds} seconds.";
        }
    }
}
