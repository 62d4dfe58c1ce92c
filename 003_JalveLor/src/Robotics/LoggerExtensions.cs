/*
 * Adds a log call that forwards to the logger only when the given flag is true.
 */
using NLog;

namespace JalveLor.Robotics
{
    internal static class LoggerExtensions
    {
        internal static void IfLog(this ILogger logger, bool shouldLog, LogLevel level, string message, params object[] args)
        {
            if (shouldLog)
            {
                logger.Log(level, message, args);
            }
        }
    }
}
