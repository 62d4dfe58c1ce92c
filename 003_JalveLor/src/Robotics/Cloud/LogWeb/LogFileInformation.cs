using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.LogWeb
{
    /// <summary>
    /// Holder class for filename and log statistics
    /// </summary>
    public class LogFileInformation
    {
        /// <summary>
        /// The log file name
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Id of the log file
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Timestamp when the file was uploaded
        /// </summary>
        public DateTime CreateTimestampUtc { get; set; }
        /// <summary>
        /// The source of the file, can be either device id or user id
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// If the file is pinned or/not
        /// </summary>
        public bool Pinned { get; set; }
        /// <summary>
        /// The size of the log file in bytes
        /// </summary>
        public long Size { get; set; }
        /// <summary>
        /// The log statistics, when file is non parsed this can be null
        /// </summary>
        public LogStatistics Statistics { get; set; }
    }


    /// <summary>
    /// Holder class for a list of log files
    /// </summary>
    public class LogFileInformationModel
    {
        /// <summary>
        /// Null when the list body has no "files" entry; the LogStorageManager list methods then
        /// return null.
        /// </summary>
        public IEnumerable<LogFileInformation> Files { get; set; }
    }
}
