/*
 * Keeps settings copied in by Initialize in one process-wide dictionary and exposes the "source"
 * entry, which is empty when absent.
 */
using System.Collections.Generic;

namespace JalveLor;

public static class AppConfig
{
    private static readonly Dictionary<string, string> _appSettings = new();

    public static string Source => _appSettings.ContainsKey("source") ? _appSettings["source"] : string.Empty;

    public static void Initialize(IReadOnlyDictionary<string, string> settings)
    {
        foreach (KeyValuePair<string, string> setting in settings)
        {
            // Dictionary.Add throws ArgumentException on a key already held, so overlapping keys
            // fail midway.
            _appSettings.Add(setting.Key, setting.Value);
        }
    }
}
