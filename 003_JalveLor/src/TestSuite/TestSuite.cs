/*
 * Runs a test bundle on a worker thread. Run sets up the statistics and the TestRunner, RunBundle
 * walks the bundle's files, and RunFile wraps each script method in a test case; the collected
 * cleanups run after the sequence. Nested bundles re-enter RunBundle through ExecuteNestedBundle,
 * which swaps _runningBundle for the nested bundle and restores the parent afterwards, because
 * PrepareBundle points the handler's working directory and asserts at whichever bundle is running.
 * InitScriptHandler must be called before Execute, since Run uses the handler and the TestRunner
 * it creates. After each run, LatestTestResult holds the first failed test case, or else the last
 * one.
 */
using System.Diagnostics;
using NLog;
using JalveLor.AlleZo;
using JalveLor.Bundle;
using JalveLor.Cpms;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.RalretraScripting;
using JalveLor.Robotics.Diagnostics;
using JalveLor.Statistics;

namespace JalveLor.TestSuite;

/// <summary>
/// Loads a bundle and runs its sequence through a script handler: each file is loaded, each of its
/// methods runs as one test case of the TestRunner, then the cleanups run. A script error or a
/// failed assert in a mandatory file terminates the sequence; the cleanups still run.
/// </summary>
public class TestSuite
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly IZipBundle _zip;
    private readonly IDeviceQuery _deviceQuery;
    private readonly IAlleZo _alleZo;
    private readonly ITestCaseStatisticsCollector _statisticsCollector;
    private readonly IJUnitReportProducer _jUnitReport;
    private readonly IConsoleBuffer _consoleBuffer;
    private readonly string _baseArchiveFolder;
    /// <summary>
    /// May be null; it is passed unchanged to DeviceState.Create and to each run's Statistics.
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> _defaultFingerprint;
    private IRalretraScriptHandler _scriptHandler;
    private IRalretraUtils _utils;
    private IntervalHandler _intervals;
    private IEnumerable<string> _scriptArguments;
    /// <summary>
    /// The bundle whose folder and asserts are current. StartTestCase reads its ArchiveFolder, so
    /// PrepareBundle must set it before any test case starts.
    /// </summary>
    private RalretraBundle _runningBundle;
    /// <summary>
    /// Set only by Load, so Close deletes extracted files but leaves alone a folder opened through
    /// LoadFromIndexFile.
    /// </summary>
    private bool _extracted;

    /// <summary>
    /// The device query, when given, lets the statistics read the device; the base archive folder
    /// is where bundles are extracted.
    /// </summary>
    public TestSuite(IZipBundle zip, IDeviceQuery deviceQuery, IAlleZo alleZo, ITestCaseStatisticsCollector statisticsCollector,
        IJUnitReportProducer jUnitReport, IConsoleBuffer consoleBuffer, string baseArchiveFolder,
        IReadOnlyDictionary<string, string> defaultFingerprint = null)
    {
        _zip = zip;
        _deviceQuery = deviceQuery;
        _alleZo = alleZo;
        _statisticsCollector = statisticsCollector;
        _jUnitReport = jUnitReport;
        _consoleBuffer = consoleBuffer;
        _baseArchiveFolder = baseArchiveFolder;
        _defaultFingerprint = defaultFingerprint;
        RalretraBundle = new RalretraBundle(zip, baseArchiveFolder);
        // Until a run completes, LatestTestResult reports failure, so a caller that reads it
        // before Execute never sees a pass.
        LatestTestResult = new TestCaseResult(new TestCase { Name = "Test suite" })
        {
            Failed = true,
            FailMessage = "The test suite has not been executed."
        };
    }

    public event EventHandler<TestSuiteCompletedArgs> TestSuiteDidComplete;
    public event EventHandler<TestSuiteScriptErrorArgs> ScriptError;
    public event EventHandler<IStatistics> StatisticsCreated;

    public TestRunner TestRunner { get; private set; }

    public TestCaseResult LatestTestResult { get; private set; }

    public RalretraBundle RalretraBundle { get; }

    public string StatisticsFolder { get; set; }

    public void Load(string path)
    {
        // Closing first stops the previous run's intervals and removes a previously extracted
        // bundle before the new one replaces it.
        Close();
        _extracted = true;
        RalretraBundle.ExtractAndOpen(path, true);
    }

    /// <summary>
    /// Opens an index file of any name; the script files are found beside it.
    /// </summary>
    public void LoadFromIndexFile(string path)
    {
        Close();
        // The path is made absolute here, so a relative path resolves against the current
        // directory at load time.
        RalretraBundle.ArchiveFolder = Path.GetDirectoryName(Path.GetFullPath(path));
        RalretraBundle.OpenIndexFile(path);
        RalretraBundle.BundleFileName = path;
    }

    public void InitScriptHandler(IRalretraScriptHandler handler, IAlleZo alleZo, IConsoleBuffer consoleBuffer,
        ITestDialogs dialogs, IFirmwareUpdate firmwareUpdate, IRalretraUtils utils, ILoginHandler loginHandler,
        ISerialComPort serialComPort, ISerialIO serialIo, ISamplers samplers, ILinkHost links,
        CpmsScriptObject cpms = null, IScriptDiagnostics scriptDiagnostics = null,
        ILanguageSelector languageSelector = null, bool debugEnabled = false)
    {
        _scriptHandler = handler;
        _utils = utils;
        // A new TestRunner is built on every call. TerminateScript lets the runner stop the
        // handler's script, and BundleExecutor lets a script start a nested bundle; dialogs that
        // do not implement IExtendedTestDialogs are passed as null.
        TestRunner = new TestRunner(alleZo, _statisticsCollector, dialogs as IExtendedTestDialogs)
        {
            TerminateScript = handler.Terminate,
            BundleExecutor = ExecuteNestedBundle
        };
        _intervals = new IntervalHandler(alleZo, this, CancellationToken.None);
        handler.ScriptError += ScriptHandlerScriptError;
        handler.Init(new List<string>(), new Dictionary<string, object>(), alleZo, consoleBuffer, dialogs,
            firmwareUpdate, TestRunner, utils, loginHandler, serialComPort, serialIo, samplers, null, links,
            _intervals, new TestSuiteFactory(this), cpms ?? new CpmsScriptObject(this), scriptDiagnostics,
            languageSelector, debugEnabled);
    }

    /// <summary>
    /// Runs the loaded bundle on a worker thread. Cancelling terminates the running script.
    /// </summary>
    public Task Execute(bool queryDevice, IEnumerable<string> scriptArguments = null, CancellationToken cancellationToken = default)
    {
        return Task.Run(() => Run(queryDevice, scriptArguments, cancellationToken));
    }

    /// <summary>
    /// Stops the intervals and removes the extracted bundle (a bundle loaded from an index file stays
    /// on disk); the suite can load and run again.
    /// </summary>
    public void Close()
    {
        _intervals?.Clear();
        if (_extracted)
        {
            RalretraBundle.CleanUp();
            _extracted = false;
        }
        RalretraBundle.Clear();
    }

    private void Run(bool queryDevice, IEnumerable<string> scriptArguments, CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        // Without a device query, the statistics are built with no device state.
        var device = _deviceQuery == null ? null : DeviceState.Create(_alleZo, _deviceQuery, _defaultFingerprint);
        var statistics = new JalveLor.Statistics.Statistics(Guid.NewGuid().ToString(), StatisticsFolder,
            device: device, defaultFingerprint: _defaultFingerprint);
        if (_statisticsCollector != null)
        {
            _statisticsCollector.Statistics = statistics;
        }
        _scriptHandler.Statistics = statistics;
        // Scripts also reach the same statistics object through the variable ralretraStatistics.
        _scriptHandler.SetVariable("ralretraStatistics", statistics);
        StatisticsCreated?.Invoke(this, statistics);
        if (queryDevice)
        {
            statistics.QueryDevice(cancellationToken);
        }

        _scriptArguments = scriptArguments;
        _jUnitReport?.Init(RalretraBundle.Name);
        TestRunner.Clear();
        TestRunner.Running = true;
        // The current directory is saved because PrepareBundle moves the utilities to the bundle's
        // folder. The finally block restores it even when the bundle throws.
        var originalDirectory = Directory.GetCurrentDirectory();
        try
        {
            // The registration is disposed when the try block ends, so a cancel that arrives after
            // the sequence has finished no longer terminates anything.
            using var registration = cancellationToken.Register(() => TestRunner.Terminate("Test suite canceled."));
            RunBundle(RalretraBundle);
        }
        finally
        {
            _utils?.SetWorkingDirectory(originalDirectory);
            TestRunner.Running = false;
            TestRunner.Completed = true;
        }

        var failed = TestRunner.TestCases.FirstOrDefault(t => t.Failed);
        var failedItem = failed?.TestResultItems.First(i => !i.Successful);
        // Example: with cases A passed, B failed and C passed, the result is built from B and the
        // message of its first unsuccessful item. If none failed, it is built from C. If there are
        // no cases, a case named after the bundle is used with an empty message.
        LatestTestResult = new ExtendedTestCaseResult(failed ?? TestRunner.TestCases.LastOrDefault() ?? new TestCase { Name = RalretraBundle.Name },
            failedItem?.Message ?? string.Empty, failedItem?.TestName, failedItem?.TestDescription, stopwatch.Elapsed);

        statistics.Passed = LatestTestResult.Pass;
        // Truncated to whole seconds, so a run of 12.9 s is stored as 12.
        statistics.Duration = (int)stopwatch.Elapsed.TotalSeconds;
        statistics.TestBundle = RalretraBundle.Name;
        statistics.Canceled = cancellationToken.IsCancellationRequested;
        _jUnitReport?.Save();
        _consoleBuffer?.Log($"{RalretraBundle.Name}: {(LatestTestResult.Pass ? "passed" : "failed " + LatestTestResult.FailMessage)}");
        TestSuiteDidComplete?.Invoke(this, new TestSuiteCompletedArgs { Statistics = statistics });
    }

    private void RunBundle(RalretraBundle bundle)
    {
        PrepareBundle(bundle);
        var cleanups = new List<(string File, string Method)>();
        foreach (var file in bundle.Files)
        {
            // Checked before each file, so after a termination the remaining files are skipped,
            // but the cleanups below still run.
            if (TestRunner.TestTerminated)
            {
                break;
            }

            if (file.Type == TestFileType.NestedBundle)
            {
                ExecuteNestedBundle(file.Name);
                continue;
            }

            // A cleanup naming a script file runs that file; otherwise it is a method of this file.
            if (!string.IsNullOrEmpty(file.Cleanup))
            {
                // Example: a cleanup of "teardown.py" becomes ("teardown.py", null) and only loads
                // that file; a cleanup of "reset" becomes (file.Name, "reset") and reloads this
                // file, then calls reset().
                cleanups.Add(file.Cleanup.EndsWith(".py") ? (file.Cleanup, null) : (file.Name, file.Cleanup));
            }

            RunFile(file);
        }

        // The bundle's own cleanup is added last, so it runs after every file's cleanup.
        if (bundle.Cleanup != null)
        {
            cleanups.Add((bundle.Cleanup.File, bundle.Cleanup.Method));
        }

        foreach (var (file, method) in cleanups)
        {
            TestRunner.AcknowledgeTerminated();
            // A cleanup is reported as a non-mandatory cleanup test case, named after its method
            // or, for a whole-file cleanup, after the file.
            StartTestCase(method ?? file, file, file, false, true);
            // A whole-file cleanup does its work by being loaded; a method cleanup is called only
            // if its file loaded.
            if (LoadScript(file) && method != null)
            {
                _scriptHandler.ExecuteMethod(AsCall(method));
            }
            EndTestCase(file);
        }
    }

    /// <summary>
    /// The file loads inside the test case of its first method (or of the file itself when it lists
    /// none), so a load error fails that case.
    /// </summary>
    private void RunFile(BundleFile file)
    {
        var methods = file.Methods.Select(m => m.Name).ToList();
        StartTestCase(methods.FirstOrDefault() ?? file.Name, file.Name, file.Description, file.IsMandatory, false);
        // A file that fails to load or lists no methods still ends its test case, so it appears in
        // the report.
        if (!LoadScript(file.Name) || methods.Count == 0)
        {
            EndTestCase(file.Name);
            return;
        }

        // The first method reuses the test case opened before loading; the termination check skips
        // the remaining methods after a script error or a failed mandatory assert.
        for (var i = 0; i < methods.Count && !TestRunner.TestTerminated; i++)
        {
            if (i > 0)
            {
                StartTestCase(methods[i], file.Name, file.Description, file.IsMandatory, false);
            }
            // Each method's test case is ended right after its call, so its result items go to the
            // report before the next method starts.
            _scriptHandler.ExecuteMethod(AsCall(methods[i]));
            EndTestCase(file.Name);
        }
    }

    private bool LoadScript(string file)
    {
        var result = _scriptHandler.LoadScriptFile(file, _scriptArguments);
        if (result.Result == ScriptResult.Ok)
        {
            return true;
        }

        // An exception in the script has terminated the test through ScriptError already.
        if (!TestRunner.TestTerminated)
        {
            // Otherwise the text of the load result becomes the termination message.
            TestRunner.Terminate(result.Text);
        }
        return false;
    }

    private void StartTestCase(string name, string file, string description, bool mandatory, bool isCleanup)
    {
        // StopOnFail follows Mandatory. WorkingFolder comes from the running bundle, so test cases
        // of a nested bundle carry the nested bundle's folder.
        TestRunner.AddTestCase(new TestCase
        {
            Name = name,
            File = file,
            Description = description,
            Mandatory = mandatory,
            StopOnFail = mandatory,
            IsCleanup = isCleanup,
            WorkingFolder = _runningBundle.ArchiveFolder
        });
        TestRunner.Begin();
    }

    private void EndTestCase(string file)
    {
        TestRunner.End();
        var testCase = TestRunner.CurrentTestCase;
        foreach (var item in testCase.TestResultItems)
        {
            // Each result item becomes one JUnit entry under the file and the test case. Skipped
            // takes precedence over successful, and only failures carry a message.
            _jUnitReport?.AddTestResult(file, testCase.Name, item.TestName,
                item.Skipped ? TestResult.Skipped : item.Successful ? TestResult.Pass : TestResult.Fail,
                item.Successful ? string.Empty : item.Message);
        }
    }

    private void PrepareBundle(RalretraBundle bundle)
    {
        _runningBundle = bundle;
        // Both the handler and the utilities are pointed at this bundle's folder.
        // ExecuteNestedBundle calls this again with the parent to point them back.
        _scriptHandler.WorkingDirectory = bundle.ArchiveFolder;
        _utils?.SetWorkingDirectory(bundle.ArchiveFolder);
        foreach (var assert in bundle.Asserts.Values)
        {
            // The asserts are given this suite's TestRunner before the handler receives them.
            assert.TestRunner = TestRunner;
        }
        _scriptHandler.AddAsserts(bundle.Asserts, bundle.Globals);
        _scriptHandler.BundleMetadata = bundle.Metadata;
    }

    /// <summary>
    /// A nested bundle is a folder or a zip in the running bundle's folder; its sequence runs with
    /// the same script handler and test runner, then the running bundle and test case go on.
    /// </summary>
    private void ExecuteNestedBundle(string name)
    {
        var parent = _runningBundle;
        var testCase = TestRunner.CurrentTestCase;
        // The name is resolved against the parent bundle's folder; if no folder of that name
        // exists, the path is treated as an archive and extracted.
        var path = Path.Combine(parent.ArchiveFolder, name);
        var nested = new RalretraBundle(_zip, _baseArchiveFolder);
        try
        {
            if (Directory.Exists(path))
            {
                nested.LoadTestsFromFolder(path);
            }
            else
            {
                nested.ExtractAndOpen(path);
            }
            RunBundle(nested);
        }
        finally
        {
            // Only an extracted nested bundle is cleaned up; a folder named directly stays on
            // disk.
            if (!Directory.Exists(path))
            {
                nested.CleanUp();
            }
            // Restoring the parent's setup and the calling test case lets the parent's sequence go
            // on, even when the nested run throws.
            PrepareBundle(parent);
            TestRunner.CurrentTestCase = testCase;
        }
    }

    private void ScriptHandlerScriptError(object sender, string message)
    {
        // Terminating a script stops it with SystemExit, which comes back here as an error.
        if (TestRunner.TestTerminated)
        {
            _logger.Debug("Script error after termination: " + message);
            return;
        }

        ScriptError?.Invoke(this, new TestSuiteScriptErrorArgs { Message = message });
        // A real script error is raised to listeners first, then ends the run with its message as
        // the termination reason.
        TestRunner.Terminate(message);
    }

    private static string AsCall(string method)
    {
        // Example: "check" becomes "check()", while "check(1)" is left as it is.
        return method.EndsWith(")") ? method : method + "()";
    }
}
