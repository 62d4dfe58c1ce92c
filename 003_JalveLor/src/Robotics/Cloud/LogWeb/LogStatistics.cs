using System;
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.LogWeb
{
    /// <summary>
    /// Per-file statistics posted by UpdateLogInformationIfNeededAsync and returned with file
    /// listings; may be absent for unparsed files.
    /// </summary>
    public class LogStatistics
    {
        /// <summary>
        /// The first log timestamp
        /// </summary>
        public DateTime FirstLogTimeStamp { get; set; }
        /// <summary>
        /// the last log timestamp
        /// </summary>
        public DateTime LastLogTimeStamp { get; set; }
        /// <summary>
        /// The count of all errors in the log and global error code
        /// </summary>
        public IReadOnlyDictionary<string,int> LogCounters { get; set; }
    }
}
