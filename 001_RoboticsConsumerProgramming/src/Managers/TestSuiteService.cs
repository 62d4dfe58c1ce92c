/*
 * Runs a firmware bundle through a single TestSuite built on the AlleZo from AlleZoService, with a
 * Python script handler wired to the same AlleZo and its link host. ExecuteAsync loads the bundle,
 * turns off connection auto-detection and broadcasts a started message so AlleZoService ignores
 * connection changes, then runs the suite. Whatever happens, it summarizes statistics, re-enables
 * auto-detection, closes the suite and broadcasts the ended message.
 */
using JalveLor.SerialComWrapper;
using JalveLor.TestSuite;
using JalveLor.RalretraParser;
using JalveLor.Zip;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Messages;
using Robotics.ConsumerProgramming.Mock;
using Robotics.ConsumerProgramming.Models;
using JalveLor.Interfaces;
using JalveLor.AlleZo;
using JalveLor.RalretraScripting;
using CommunityToolkit.Mvvm.Messaging;

namespace Robotics.ConsumerProgramming.Managers;

/// <summary>
/// Wraps one shared TestSuite that loads and runs firmware-update bundles against the device owned
/// by the injected AlleZoService.
/// </summary>
public class TestSuiteService
{
    private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    private readonly TestSuite _testSuite;
    private readonly AlleZoService _alleZoService;
    private readonly StatisticService _statisticService;

    public bool IsExecuting { get; private set; }

    public TestSuiteService(AlleZoService alleZoService,
        FirmwareUpdateService firmwareUpdateService, StatisticService statisticService, ISettings settings)
    {
        _alleZoService = alleZoService;
        _statisticService = statisticService;
        
        var alleZo = _alleZoService.GetAlleZo();
        
        // The suite uses the same AlleZo instance as AlleZoService and loads bundles relative to
        // the configured firmware directory.
        _testSuite = new TestSuite(new ZipBundle(), null, alleZo,
            _statisticService.TestCaseStatisticsCollector, null, null,
            settings.GetFirmwareDirectoryPath());
        
        var scriptHandler = new PythonScriptHandler();
        _testSuite.InitScriptHandler(scriptHandler, alleZo,
            new ConsoleBuffer(), new TestDialogs(), firmwareUpdateService, new DefaultRalretraUtils(),
            new LoginHandlerMock(), null, null, null, alleZo.LinkHost);
        
        // An extra Python search path is added only when the settings provide one.
        if(settings.GetPythonLibDirectoryPath() != null)
        {
            scriptHandler.AddSearchPath(settings.GetPythonLibDirectoryPath());
            _logger.Trace($"TestSuiteService: Added {settings.GetPythonLibDirectoryPath()} as a search path in PythonScriptHandler");
        }
    }
    

    public async Task<TestCaseResult> ExecuteAsync(string bundlePath, CancellationToken cancellationToken)
    {
        try
        {
            // If Load throws, the remaining steps are skipped, but the finally block still runs
            // every cleanup step.
            _testSuite.Load(bundlePath);
            _alleZoService.DisableAutoDetectConnected();
            IsExecuting = true;
            // AlleZoService reacts to this message by ignoring connection changes until the
            // matching ended message is sent.
            WeakReferenceMessenger.Default.Send(new FirmwareUpdateStartedMessage());
            await _testSuite.Execute(false, null, cancellationToken);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error when updating mower firmware");
        }
        finally
        {
            // A failed summary is logged and does not stop the cleanup steps that follow it.
            try
            {
                await _statisticService.SummarizeTestResult(_testSuite.RalretraBundle.Metadata.UniqueDescriptiveName,
                    _testSuite.LatestTestResult.Pass);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error when summarizing test result");
            }
            _alleZoService.EnableAutoDetectConnected();
            _testSuite.Close();
            IsExecuting = false;
            // Sent last, after the suite is closed and IsExecuting is false, so AlleZoService
            // resumes handling connection changes only after that point.
            WeakReferenceMessenger.Default.Send(new FirmwareUpdateEndedMessage());
        }

        // Errors are logged above rather than thrown, so callers learn the outcome only from the
        // returned result.
        return _testSuite.LatestTestResult;
    }
}
