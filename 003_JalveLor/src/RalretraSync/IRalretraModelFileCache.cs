using System.IO.Compression;
using NLog;
using JalveLor.Robotics.Cloud;
using JalveLor.RalretraParser;
using JalveLor.RalretraSync;

namespace JalveLor.RalretraSync
{
    /// <summary>
    /// Gives where a cached model file lives locally.
    /// </summary>
    public interface IRalretraModelFileCache
    {
        /// <summary>
        /// If the model is defined to be cached for this platform, and the model file exists.
        /// </summary>
        string GetLocalFilePath(RalretraModel ralretraModel);
    }
}
