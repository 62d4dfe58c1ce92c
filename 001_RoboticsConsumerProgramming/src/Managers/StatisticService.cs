/*
 * Builds a firmware-update test result from the statistics collector, then adds the device's
 * identifiers and configuration and the app platform. It posts the result as JSON to the backend's
 * tests endpoint. Callers record test cases through TestCaseStatisticsCollector and then call
 * SummarizeTestResult to send the summary.
 */
using System.Text;

namespace Robotics.ConsumerProgramming.Managers;

public class StatisticService : ConsumerBackendApiBase
{
    private readonly NLog.ILogger _logger;
    
    private const string Source = "ConsumerProgramming";
    private const string Type = "FirmwareUpdate";
    
    private readonly Interfaces.ISettings _settings;
    private readonly AlleZoService _alleZoService;
    private readonly string _backendUrl;
    private readonly string _applicationVersion;
    /// <summary>
    /// Public so that callers can feed test-case data in before SummarizeTestResult reads its
    /// Statistics.
    /// </summary>
    public readonly JalveLor.TestSuite.TestCaseStatisticsCollector TestCaseStatisticsCollector;
    
    public StatisticService(HttpClient client, Interfaces.IApplicationUpdateManager updateManager, Interfaces.ISettings settings, AlleZoService alleZoService, string backendUrl = "https://backend.example") : base(client)
    {
        _settings = settings;
        _alleZoService = alleZoService;
        _backendUrl = backendUrl;
        _logger = NLog.LogManager.GetCurrentClassLogger();
        _applicationVersion = updateManager.GetApplicationVersion();
        TestCaseStatisticsCollector = new JalveLor.TestSuite.TestCaseStatisticsCollector();
    }
    
    public async Task SummarizeTestResult(string bundleName, bool passed)
    {
        var statistics = (JalveLor.Statistics.Statistics)TestCaseStatisticsCollector.Statistics;
        {
            statistics.Source = Source;
            statistics.Type = Type;
            statistics.SourceVersion = _applicationVersion;
            statistics.TestBundle = bundleName;
            statistics.Passed = passed;
        }
        var deviceState = _alleZoService.GetDeviceState();
        // The configuration is read before the loops below. Errors here are not caught and reach
        // the caller, unlike upload errors.
        await deviceState.ReadConfigurationAsync(CancellationToken.None);
        foreach (var (key, value) in deviceState.Identifiers)
        {
            // Each identifier becomes a fingerprint entry, and each configuration entry becomes a
            // state value.
            statistics.AddOrUpdateFingerprint(key, value);
        }
        foreach (var (key, value) in deviceState.Configuration)
        {
            statistics.SetState(key, value);
        }

        // Resources are replaced by a single platform group holding the OS, for example platform,
        // then os, then the platform name from settings.
        var resources = new Dictionary<string, Dictionary<string, string>>
        {
            { "platform", new Dictionary<string, string>
            {
                { 
                    "os",
                    _settings.GetPlatform().ToString()
                }
            } }
        };
        statistics.OverrideResources(resources);
        await UploadTestResultAsync(statistics, CancellationToken.None);

    }
    
    /// <summary>
    /// Posts the JSON form of the result. A failed status or an exception is logged and not
    /// rethrown, so SummarizeTestResult completes either way.
    /// </summary>
    private async Task UploadTestResultAsync(JalveLor.Robotics.Cloud.Devices.TestResult testResult, CancellationToken cancellationToken)
    {
        try
        {
            var content = new StringContent(testResult.ToJson(), Encoding.UTF8, "application/json");
            var response = await Client.PostAsync($"{_backendUrl}/tests", content, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                _logger.Info("Successfully posted test result");
                return;
            }

            _logger.Error($"Failed to post data to url: {_backendUrl}, reason: {response.ReasonPhrase}");
        }
        catch (Exception ex)
        {
            _logger.Error(ex, $"Failed to post data to url: {_backendUrl}");
        }
    }
}
