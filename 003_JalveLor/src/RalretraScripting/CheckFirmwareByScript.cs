/*
 * Runs a Python firmware-check script and gathers its outcome in one shared CheckFirmwareResult.
 * RunBundle unpacks a bundle archive and switches the working directory to the bundle folder. It
 * then passes the bundle's script file and method to Run, and afterwards restores the directory
 * and cleans up the bundle. Run replaces the script handler, resets the shared result to
 * pessimistic defaults, loads the script and calls the method; the script writes into the result
 * through the global ralretraCheckFirmwareResult. While the method runs, formal messages from
 * test-runner result items are parsed into the result, and handler errors mark it failed and are
 * raised through ScriptError.
 */
using System;
using System.IO;
using System.Threading;
using IronPython.Runtime.Exceptions;
using NLog;
using JalveLor.Bundle;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.Robotics.Models.PublicMessage;
using JalveLor.TestSuite;
using JalveLor.AlleZo;
using JalveLor.Zip;

namespace JalveLor.RalretraScripting;

public class CheckFirmwareByScript
{
    /// <summary>
    /// Raised with the error text when a script fails to load, and when the script handler reports
    /// an error while running.
    /// </summary>
    public event EventHandler<string> ScriptError;

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly IAlleZo _alleZo;
    private readonly ILinkHost _links;
    private readonly IConsoleBuffer _consoleBuffer;
    private readonly IRalretraUtils _ralretraUtils;
    private readonly TestRunner _testRunner;
    /// <summary>
    /// One instance lives as long as this object and is handed to every script handler, so it is
    /// cleared and refilled rather than replaced.
    /// </summary>
    private readonly CheckFirmwareResult _checkFirmwareResult = new();
    private readonly string _overrideBundleBaseArchiveFolder;

    private PythonScriptHandler _scriptHandler;
    /// <summary>
    /// Holds a value only while RunBundle runs; InitializeScriptHandler copies it into each new
    /// handler's WorkingDirectory.
    /// </summary>
    private string _bundleWorkingDirectory;

    public CheckFirmwareByScript(
        IAlleZo alleZo,
        ILinkHost links,
        IConsoleBuffer consoleBuffer,
        IRalretraUtils ralretraUtils = null,
        TestRunner testRunner = null,
        string overrideBundleBaseArchiveFolder = ""
    )
    {
        _alleZo = alleZo;
        _links = links;
        _consoleBuffer = consoleBuffer;
        // Optional collaborators fall back to default implementations, so callers need to pass
        // only the device, links and console buffer.
        _ralretraUtils = ralretraUtils ?? new DefaultRalretraUtils();
        _testRunner = testRunner ?? new TestRunner(_alleZo, new TestCaseStatisticsCollector(), null);
        // Subscribes to the error event of this first handler; InitializeScriptHandler
        // replaces it and subscribes each later handler itself.
        _scriptHandler = new PythonScriptHandler(null, null);
        _scriptHandler.ScriptError += ScriptHandlerOnScriptError;

        _overrideBundleBaseArchiveFolder = overrideBundleBaseArchiveFolder;

        InitializeScriptHandler();
    }

    public CheckFirmwareResult RunBundle(string bundleFile, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(bundleFile))
        {
            _logger.Error($"Failed to check firmware, file: {bundleFile} does not exist.");
            // A missing bundle file reports Failed but not FirmwareNeedUpdate, and it returns a
            // fresh object rather than the shared result.
            return new CheckFirmwareResult { Failed = true, FirmwareNeedUpdate = false };
        }

        var bundle = new RalretraBundle(new ZipBundle(), _overrideBundleBaseArchiveFolder);

        bundle.ExtractAndOpen(bundleFile, false);

        // Stored before Run, so the handler that Run creates through InitializeScriptHandler gets
        // the extracted folder as its working directory.
        _bundleWorkingDirectory = bundle.ArchiveFolder;

        // Remembered so that the finally block can restore it even when the check throws or is
        // cancelled.
        var originalDirectory = Directory.GetCurrentDirectory();

        try
        {
            _ralretraUtils.SetWorkingDirectory(bundle.ArchiveFolder);

            return Run(bundle.CheckFirmwareInfo.File, bundle.CheckFirmwareInfo.Method, cancellationToken);
        }
        finally
        {
            _ralretraUtils.SetWorkingDirectory(originalDirectory);
            // Cleared so that a later direct call to Run does not point a new handler at a folder
            // that CleanUp removes.
            _bundleWorkingDirectory = null;

            bundle.CleanUp();
        }
    }

    public CheckFirmwareResult Run(string scriptFile, string methodName, CancellationToken cancellationToken = default)
    {
        string methodExecuteString;

        // A method name that already ends in ')' runs as given, so callers can pass arguments; for
        // example, 'check' becomes 'check()', while 'check(1)' stays unchanged.
        if (methodName.EndsWith(")"))
        {
            methodExecuteString = methodName;
        }
        else
        {
            methodExecuteString = $"{methodName}()";
        }

        // Each run gets a fresh handler, so state from an earlier script does not carry over; this
        // call also applies the current bundle working directory.
        InitializeScriptHandler();

        // Cleared rather than replaced, because the script holds this exact instance under the
        // name ralretraCheckFirmwareResult.
        _checkFirmwareResult.Clear();

        // script might "just" terminate prematurely in some error cases, so pessimistic defaults
        _checkFirmwareResult.Failed = true;
        _checkFirmwareResult.FirmwareNeedUpdate = true;

        try
        {
            // Subscribed only for this run and removed in finally, so repeated runs do not stack
            // handlers.
            _testRunner.NewTestResultItem += TestRunnerOnNewTestResultItem;
            cancellationToken.ThrowIfCancellationRequested();

            var result = _scriptHandler.LoadScriptFile(scriptFile, null);

            cancellationToken.ThrowIfCancellationRequested();

            // A load error returns a fresh result that says no update is needed, and the shared
            // result keeps its pessimistic defaults.
            if (result.Result == ScriptResult.Error)
            {
                FireScriptError(result.Text);
                return new CheckFirmwareResult { Failed = true, FirmwareNeedUpdate = false };
            }

            _testRunner.AddPlaceholderTestCase();
            _scriptHandler.ExecuteMethod(methodExecuteString);
        }
        catch (OperationCanceledException)
        {
            // Terminating the IronPython handler may raise SystemExitException; it is swallowed so
            // that the cancellation itself is rethrown.
            try
            {
                _scriptHandler?.Terminate("Cancellation requested for firmware check");
            }
            catch (SystemExitException)
            {
                // normal
            }

            throw;
        }
        finally
        {
            _testRunner.NewTestResultItem -= TestRunnerOnNewTestResultItem;
        }

        // Returns the shared instance, so a caller that keeps it will see it reset by the next
        // Run.
        return _checkFirmwareResult;
    }

    public void Terminate()
    {
        _scriptHandler?.Terminate("Check script terminated by user.");
    }

    protected virtual void FireScriptError(string e)
    {
        ScriptError?.Invoke(this, e);
    }

    /// <summary>
    /// Marks the shared result failed before forwarding the error, because the script may stop
    /// without writing its own outcome.
    /// </summary>
    private void ScriptHandlerOnScriptError(object sender, string s)
    {
        _checkFirmwareResult.Failed = true;
        FireScriptError(s);
    }

    private void InitializeScriptHandler()
    {
        // Disposes the previous handler before replacing it with a new one.
        _scriptHandler?.Dispose();
        _scriptHandler = new PythonScriptHandler(null, null);
        _scriptHandler.ScriptError += ScriptHandlerOnScriptError;

        // Exposes the shared result to the script as a global named ralretraCheckFirmwareResult.
        var extra = new System.Collections.Generic.Dictionary<string, object>
        {
            {"ralretraCheckFirmwareResult", _checkFirmwareResult}
        };

        _scriptHandler.Init(
            new System.Collections.Generic.List<string>(),
            extra,
            _alleZo,
            _consoleBuffer,
            null,
            null,
            _testRunner,
            _ralretraUtils,
            null,
            null,
            null,
            null,
            null,
            _links,
            null,
            null,
            null,
            null,
            null,
            false,
            null
        );

        // Set after Init, because the setter needs the engine that Init loads.
        if (_bundleWorkingDirectory != null)
        {
            _scriptHandler.WorkingDirectory = _bundleWorkingDirectory;
        }
    }

    private void TestRunnerOnNewTestResultItem(object sender, TestResultItem e)
    {
        // Only messages recognised as formal public messages are parsed; other test result items
        // are ignored.
        if (PublicMessage.IsAFormalMessage(e.Message))
        {
            _checkFirmwareResult.AddPublicMessage(PublicMessage.Parse(e.Message, e.TestDescription, e.Successful));
        }
    }
}
