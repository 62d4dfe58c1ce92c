/*
 * Copies every appSettings entry from the application configuration file into AppConfig, then
 * reads "source" back from there.
 */
using System.Collections.Generic;
using System.Configuration;

namespace JalveLor;

public static class NetCoreAppConfig
{
    public static string Source => AppConfig.Source;

    public static void Initialize()
    {
        var appSettings = new Dictionary<string, string>();
        foreach (var key in ConfigurationManager.AppSettings)
        {
            appSettings.Add(key.ToString(), ConfigurationManager.AppSettings[key.ToString()]);
        }

        // Calling Initialize twice throws, because AppConfig rejects keys it already holds.
        AppConfig.Initialize(appSettings);
    }
}
