/*
 * Forwards warning and error messages to static event subscribers with a null sender; with no
 * subscribers, a message is simply dropped.
 */
using System;

namespace JalveLor;

public static class IssuePublisher
{
    /// <summary>
    /// Static events keep handlers attached for the process lifetime until they are removed.
    /// </summary>
    public static event EventHandler<string> OnWarn;
    public static event EventHandler<string> OnError;

    public static void Warn(string message)
    {
        FireOnWarn(message);
    }

    public static void Error(string message)
    {
        FireOnError(message);
    }

    private static void FireOnWarn(string e)
    {
        OnWarn?.Invoke(null, e);
    }

    private static void FireOnError(string e)
    {
        OnError?.Invoke(null, e);
    }
}
