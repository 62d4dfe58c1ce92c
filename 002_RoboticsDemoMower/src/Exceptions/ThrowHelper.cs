/*
 * Helpers that create DemoMowerException. Ensure throws when its condition is false.
 * FatalException logs a fatal message under the caller's logger and returns the exception without
 * throwing it, so the caller must throw it.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using NLog;
using ILogger = NLog.ILogger;
using LogFactory = NLog.LogFactory;

namespace Robotics.DemoMower.Exceptions;

internal static class ThrowHelper
{
    private static readonly NLog.Logger GeneralLogger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Throws a <see cref="DemoMowerException"/> if the specified value is false
    /// </summary>
    [StackTraceHidden]
    public static void Ensure([DoesNotReturnIf(false)] bool value, string errorMessage)
    {
        if (value) return;
        throw new DemoMowerException(errorMessage);
    }

    public static DemoMowerException FatalException(string message)
    {
        var logger = GetLoggerForCallingCode(LogManager.LogFactory);

        logger.Fatal(message);
        return new DemoMowerException(message);
    }

    /// <summary>
    /// Frame 0 is this method and frame 1 is FatalException, so frame 2 is the code that called
    /// FatalException.
    /// </summary>
    private static Logger GetLoggerForCallingCode(this LogFactory logFactory)
    {
        try
        {
            var callingType = new StackFrame(2, false).GetMethod()!.DeclaringType!;
            return logFactory.GetLogger(callingType.FullName!);
        }
        catch (Exception)
        {
            // Any failure, such as a missing method or declaring type, falls back to the class's
            // own logger.
            GeneralLogger.Warn("Could not get logger for calling code, using general logger");
            return GeneralLogger;
        }
    }
}
