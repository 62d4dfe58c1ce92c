using System.IO;

namespace JalveLor.Robotics.Cloud.LogWeb
{
    /// <summary>
    /// Model class for returning a stream of a log file to read
    /// </summary>
    public class LogReadInformation
    {
        /// <summary>
        /// Source of the the log file, containins serial and/or userid
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The file name of the log file
        /// </summary>
        public string FileName { get; set; }
        
        /// <summary>
        /// The file itself as a stream
        /// </summary>
        public Stream Stream { get; set; }
    }
}
