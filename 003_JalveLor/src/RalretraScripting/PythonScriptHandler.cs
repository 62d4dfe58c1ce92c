/*
 * Hosts an IronPython engine with one scope where host services, application variables and loaded
 * scripts all live. Init stores the services and calls LoadScriptRuntime, which builds the
 * runtime, adds assemblies and publishes globals; nothing else works before that. Each script load
 * resets the termination flag and installs a trace hook that calls IsAlive, so Terminate stops
 * running Python by making the hook call sys.exit. Failures become ScriptError events or error
 * results, not exceptions. Dispose clears scope and globals before shutting the runtime down, and
 * leaves state shared with clones intact.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IronPython.Hosting;
using IronPython.Runtime.Exceptions;
using IronPython.Runtime.Types;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using NLog;
using JalveLor.Bundle;
using JalveLor.Cpms;
using JalveLor.Format;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.Robotics.Diagnostics;
using JalveLor.TestSuite;
using JalveLor.AlleZo;
using JalveLor.Watches;

namespace JalveLor.RalretraScripting;

public class PythonScriptHandler : IRalretraScriptHandler, IDisposable
{
    /// <summary>
    /// Host services are handed over by Init and published to scripts as globals in
    /// LoadScriptRuntime.
    /// </summary>
    protected IConsoleBuffer ConsoleBuffer;

    protected ITestDialogs Dialogs;
    protected IAlleZo AlleZo;
    protected ITestRunner TestRunner;
    protected IFirmwareUpdate FirmwareUpdate;
    protected IRalretraUtils RalretraUtils;
    protected ISerialComPort SerialComPort;
    protected ISerialIO SerialIo;
    protected ILoginHandler LoginHandler;
    protected ISamplers Samplers;
    protected ILinkHost Links;

    private readonly Logger _logger;
    /// <summary>
    /// Assembly names are added before the caller's references on every load. They are passed to
    /// clones, which build their own set from them.
    /// </summary>
    private readonly HashSet<string> _defaultReferences;


    private ScriptEngine _engine;
    private ScriptScope _scope;
    /// <summary>
    /// Set by Terminate and Dispose and reset at the start of each script load. IsAlive and
    /// ExecuteMethod read it to stop Python code.
    /// </summary>
    private bool _isTerminated;
    private IScriptDiagnostics _scriptDiagnostics;
    private ILanguageSelector _languageSelector;
    private CpmsScriptObject _cpms;
    private IntervalHandler _intervals;
    private TestSuiteFactory _testFactory;

    private RalretraFormatScriptObject _ralretraFormat;

    /// <summary>
    /// Application variables from Init. Clone hands the same dictionary to the clone, which is why
    /// a clone does not clear it on Dispose.
    /// </summary>
    private Dictionary<string, object> _variables;

    private string _workingDirectory;
    private bool _isDisposed;
    /// <summary>
    /// Fixed in LoadScriptRuntime. It switches on the ptvsd import, the wait for a debugger after
    /// loads, and ptvsd.close on terminate.
    /// </summary>
    private bool _debugEnabled;
    /// <summary>
    /// True only for handlers made by Clone. They share _variables and _intervals with their
    /// source, so their Dispose leaves those untouched.
    /// </summary>
    private bool _sharesState;

#pragma warning disable 67

    /// <summary>
    /// NotifyScriptError can raise this twice for one failure: once with the formatted traceback
    /// and once with the plain message.
    /// </summary>
    public event EventHandler<string> ScriptError;

#pragma warning restore 67

    /// <summary>
    /// Raised by Terminate after the flag is set and before intervals are cleared.
    /// </summary>
    public event Action ScriptTerminated;

    /// <summary>
    /// Set to the handler last loaded with debugging enabled. Nothing in this class clears it.
    /// </summary>
    public static PythonScriptHandler DebugInstance { get; private set; }

    /// <summary>
    /// Options used to create the runtime. Debug mode adds Debug, Tracing and Frames to
    /// LightweightScopes.
    /// </summary>
    private Dictionary<string, object> _options;

    public IReadOnlyDictionary<string, object> Options => _options;

    public IStatistics Statistics { get; set; }

    /// <summary>
    /// Only sets up logging and default references; duplicates in defaultReferences collapse in the
    /// set. The engine does not exist yet, so anything touching _engine or _scope throws until Init
    /// or LoadScriptRuntime has run.
    /// </summary>
    public PythonScriptHandler(Logger overrideLogger = null, IEnumerable<string> defaultReferences = null)
    {
        _logger = overrideLogger ?? LogManager.GetCurrentClassLogger();
        _defaultReferences = defaultReferences?.ToHashSet() ?? new HashSet<string>();
    }

    /// <summary>
    /// The setter swaps the previous directory for the new one in the engine's module search paths
    /// and adds no duplicate. GetAbsolutePath also resolves script paths against it. It needs a
    /// loaded engine.
    /// </summary>
    public string WorkingDirectory
    {
        get => _workingDirectory;
        set
        {
            var searchPaths = _engine.GetSearchPaths();

            if (_workingDirectory != null)
            {
                searchPaths.Remove(_workingDirectory);
            }

            if (!searchPaths.Contains(value))
            {
                searchPaths.Add(value);
            }

            _engine.SetSearchPaths(searchPaths);
            _workingDirectory = value;
        }
    }

    /// <summary>
    /// IsAlive calls this with frame, event, arg and the scope on every trace event. It returns
    /// nothing, so it can inspect execution but cannot stop it.
    /// </summary>
    public Action<object, object, object, object> DebugInline { get; set; }

    /// <summary>
    /// Write-only; it publishes the value as the ralretraBundleMetadata global and needs a loaded
    /// engine.
    /// </summary>
    public BundleMetadata BundleMetadata
    {
        set => SetGlobalVariable("ralretraBundleMetadata", value);
    }

    /// <summary>
    /// Invoked just before and just after the blocking wait in WaitForExternalDebugger.
    /// </summary>
    internal Action WaitingForExternalDebugger { get; set; }
    internal Action ExternalDebuggerAttached { get; set; }


    /// <summary>
    /// Dynamic view that lets the IsAlive callback be set and cleared as a plain attribute of the
    /// scope.
    /// </summary>
    private dynamic DynamicScope => _scope;


    /// <summary>
    /// Publishes a new RalretraAsserts as ralretraAsserts, replacing any earlier one. It needs a
    /// loaded engine.
    /// </summary>
    public void AddAsserts(Dictionary<string, IAssert> asserts, Dictionary<string, object> globals)
    {
        var ralretraAsserts = new RalretraAsserts(asserts, globals);
        SetGlobalVariable("ralretraAsserts", ralretraAsserts);
    }

    /// <summary>
    /// Creates a fresh runtime, engine and scope each time it is called. It reads the service
    /// fields as they are now, so Init must assign them first.
    /// </summary>
    public void LoadScriptRuntime(IEnumerable<string> references, Dictionary<string, object> variables,
                                  bool debugEnabled = false)
    {
        _logger.Debug("Begin loading of Python runtime.");
        _debugEnabled = debugEnabled;
        if (_debugEnabled)
        {
            _options = new Dictionary<string, object>
            {
                ["Debug"] = true,
                ["Tracing"] = true,
                ["Frames"] = true,
                ["LightweightScopes"] = true
            };
            _logger.Info("Debug enabled, starting IronPython with flags: " + string.Join(",", _options.Keys));
            var runtime = new ScriptRuntime(Python.CreateRuntimeSetup(_options));
            // With this flag set, the runtime's console streams point at Stream.Null, so Python
            // print output and input go nowhere.
            if (JalveLorFeature.IronPythonStreamsNull)
            {
                runtime.IO.SetInput(Stream.Null, System.Text.Encoding.UTF8);
                runtime.IO.SetOutput(Stream.Null, System.Text.Encoding.UTF8);
                runtime.IO.SetErrorOutput(Stream.Null, System.Text.Encoding.UTF8);
            }

            _engine = Python.GetEngine(runtime);

            _scope = _engine.CreateScope();

            // Add exe path to search path.
            var searchPaths = _engine.GetSearchPaths();
            searchPaths.Add(DirectoryHelper.GetExeFolder());
            _engine.SetSearchPaths(searchPaths);

            // Load PTVSD.
            _engine.Execute("import ptvsd", _scope);
            // Runs ptvsd.close right after the import. The attach wait happens later, after
            // scripts have loaded.
            StopExternalDebugging();
            DebugInstance = this;
        }
        else
        {
            _options = new Dictionary<string, object>
            {
                ["LightweightScopes"] = true
            };
            var runtime = new ScriptRuntime(Python.CreateRuntimeSetup(_options));
            if (JalveLorFeature.IronPythonStreamsNull)
            {
                runtime.IO.SetInput(Stream.Null, System.Text.Encoding.UTF8);
                runtime.IO.SetOutput(Stream.Null, System.Text.Encoding.UTF8);
                runtime.IO.SetErrorOutput(Stream.Null, System.Text.Encoding.UTF8);
            }

            _engine = Python.GetEngine(runtime);
            _scope = _engine.CreateScope();
        }

        // These imports run in the scope, so script files executed later in the same scope see
        // clr, time, System and sys. Referencing JalveLor must come before the star imports below.
        _engine.Execute("import clr", _scope);
        _engine.Execute("import time", _scope);
        _engine.Execute("import System", _scope);
        _engine.Execute("import sys", _scope);
        _engine.Execute("clr.AddReference('JalveLor')", _scope);

        // Binds File to the .NET System.IO.File type, so scripts calling File get the .NET static
        // methods.
        SetGlobalVariable("File", DynamicHelpers.GetPythonTypeFromType(typeof(File)));
        _engine.Execute("clr.AddReference('System.IO.FileSystem')", _scope);
        _engine.Execute("clr.AddReference('System.IO.Compression')", _scope);

        // Each name is pasted inside single quotes into Python source, so it must not contain a
        // quote.
        foreach (var reference in references)
        {
            _engine.Execute("clr.AddReference('" + reference + "')", _scope);
        }

        // Each star import needs its assembly referenced above. A failing import throws out of
        // LoadScriptRuntime.
        _engine.Execute("from JalveLor import *", _scope);
        _engine.Execute("from JalveLor.Interfaces import *", _scope);
        _engine.Execute("from JalveLor.RalretraParser import *", _scope);
        _engine.Execute("from JalveLor.RalretraScripting import *", _scope);
        _engine.Execute("from JalveLor.Bundle import *", _scope);
        _engine.Execute("from JalveLor.TestSuite import *", _scope);
        _engine.Execute("from JalveLor.Watches import *", _scope);
        _engine.Execute("from JalveLor.Linking import *", _scope);

        _engine.Execute("from JalveLor.AlleZo import *", _scope);

        // Variables set natively, always needed for script library
        SetGlobalVariable("ralretraCpms", _cpms);
        SetGlobalVariable("ralretraTestSuite", _testFactory);
        SetGlobalVariable("alleZo", AlleZo);
        SetGlobalVariable("ralretraConsole", ConsoleBuffer);
        SetGlobalVariable("ralretraFirmwareUpdate", FirmwareUpdate);
        SetGlobalVariable("ralretraTestRunner", TestRunner);
        SetGlobalVariable("ralretraDialogs", Dialogs);
        SetGlobalVariable("ralretraUtils", RalretraUtils);
        // Deliberately the same device object as alleZo, under a second name.
        SetGlobalVariable("ralretraSeltedorUtils", AlleZo);
        SetGlobalVariable("ralretraStatistics", Statistics);
        SetGlobalVariable("ralretraSerialComPort", SerialComPort);
        SetGlobalVariable("ralretraSerialIO", SerialIo);
        SetGlobalVariable("ralretraSamplers", Samplers);
        SetGlobalVariable("ralretraLinks", Links);
        SetGlobalVariable("ralretraInterval", _intervals);
        SetGlobalVariable("ralretraDiagnostics", _scriptDiagnostics);
        SetGlobalVariable("ralretraLanguageSelector", _languageSelector);
        SetGlobalVariable("ralretraFormat", _ralretraFormat);
        // Variables set by application
        foreach (var kvp in variables)
        {
            SetGlobalVariable(kvp.Key, kvp.Value);
        }
        
        _logger.Debug("Python runtime loaded.");
    }

    /// <summary>
    /// Runs each .py file in list order into the shared scope and skips other names. For example,
    /// ["a.py", "b.txt", "c.py"] runs a.py, then c.py. The first missing or failing file ends the
    /// loop and returns Error with the Python traceback, without raising ScriptError and without
    /// waiting for a debugger.
    /// </summary>
    public ScriptExecutionResult LoadScriptFiles(List<string> files, IEnumerable<string> scriptArguments = null)
    {
        // Must be reset before the trace hook is installed; otherwise an earlier Terminate would
        // make the new scripts exit at their first traced event.
        _isTerminated = false;

        EnableTerminatedCheck();
        SetCommandArguments(scriptArguments);

        foreach (var file in files)
        {
            // The check is case-sensitive, so a file named X.PY is skipped.
            if (file.EndsWith(".py"))
            {
                string absolutePath = GetAbsolutePath(file);
                if (!new FileInfo(absolutePath).Exists)
                {
                    return new ScriptExecutionResult
                    {
                        Text = $"Failed to load script {absolutePath}, relativePath not found.",
                        Result = ScriptResult.Error
                    };
                }

                try
                {
                    _engine.ExecuteFile(absolutePath, _scope);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    // If the service is missing, text is null and the message ends after the
                    // header line.
                    var exceptionOperations = _engine.GetService<ExceptionOperations>();
                    string text = exceptionOperations?.FormatException(e);

                    return new ScriptExecutionResult
                    {
                        Text = $"Error when loading script {absolutePath} :\r\n" + text,
                        Result = ScriptResult.Error
                    };
                }
            }
        }

        // In debug mode this blocks until a debugger attaches, after all files have run.
        if (_debugEnabled)
        {
            WaitForExternalDebugger();
        }

        return new ScriptExecutionResult {Text = "", Result = ScriptResult.Ok};
    }

    /// <summary>
    /// Unlike LoadScriptFiles, it runs a file of any extension and also reports failures through
    /// ScriptError. It still waits for a debugger after a failed run. The result text is only the
    /// exception message.
    /// </summary>
    public ScriptExecutionResult LoadScriptFile(string file, IEnumerable<string> scriptArguments = null)
    {
        _isTerminated = false;
        
        EnableTerminatedCheck();
        SetCommandArguments(scriptArguments);

        Exception exception = null;
        file = GetAbsolutePath(file);

        _logger.Debug("Load script relativePath " + file);
        if (new FileInfo(file).Exists == false)
        {
            _logger.Warn("Script relativePath missing : " + file);
            return new ScriptExecutionResult
            {
                Text = $"Failed to load script {file}, relativePath not found.",
                Result = ScriptResult.Error
            };
        }

        try
        {
            _engine.ExecuteFile(file, _scope);
        }
        catch (SystemExitException e)
        {
            exception = e;
            FireScriptError(e.Message);
        }
        catch (Exception e)
        {
            exception = e;
            _logger.Error(e);
            NotifyScriptError(e);
        }

        if (_debugEnabled)
        {
            WaitForExternalDebugger();
        }

        if (exception != null)
        {
            return new ScriptExecutionResult {Text = exception.Message, Result = ScriptResult.Error};
        }

        return new ScriptExecutionResult {Text = "", Result = ScriptResult.Ok};
    }

    /// <summary>
    /// Running Python code exits at its next traced event. Later ExecuteMethod calls are ignored
    /// until a script file is loaded again.
    /// </summary>
    public void Terminate(string message)
    {
        _logger.Info($"PythonScriptHandler terminating due to: " + message);
        _isTerminated = true;

        ScriptTerminated?.Invoke();

        // Clones receive the same IntervalHandler, so terminating a clone clears its source's
        // intervals too.
        _intervals?.Clear();
        
        StopExternalDebugging();
    }

    /// <summary>
    /// Stores the services and then loads the runtime. It must run before any script load, because
    /// the engine and scope are created here. The debug flag only reaches LoadScriptRuntime.
    /// </summary>
    public void Init(IEnumerable<string> references, Dictionary<string, object> variables, IAlleZo device,
                     IConsoleBuffer consoleBuffer, ITestDialogs dialogs, IFirmwareUpdate firmwareUpdate,
                     ITestRunner testRunner, IRalretraUtils utils, ILoginHandler loginHandler,
                     ISerialComPort serialComPort, ISerialIO serialIo, ISamplers samplers, IStatistics statistics,
                     ILinkHost links, IntervalHandler intervals, TestSuiteFactory testFactory,
                     CpmsScriptObject cpms = null, IScriptDiagnostics scriptDiagnostics = null,
                     ILanguageSelector languageSelector = null,
                     bool debugEnabled = false, RalretraFormatScriptObject ralretraFormat = null)
    {
        AlleZo = device;
        ConsoleBuffer = consoleBuffer;
        Dialogs = dialogs;
        FirmwareUpdate = firmwareUpdate;
        TestRunner = testRunner;
        RalretraUtils = utils;
        LoginHandler = loginHandler;
        SerialComPort = serialComPort;
        SerialIo = serialIo;
        Samplers = samplers;
        Statistics = statistics;
        Links = links;
        _intervals = intervals;
        _testFactory = testFactory;

        _variables = variables;
        _cpms = cpms;

        _scriptDiagnostics = scriptDiagnostics;

        _languageSelector = languageSelector;
        
        // Without a supplied formatter, one is built only when the device is the concrete
        // AlleZo; otherwise ralretraFormat stays null in scripts.
        if (ralretraFormat == null)
        {
            if (device is AlleZo.AlleZo alleZo)
            {
                _logger.Trace("Creating instance of RalretraFormatter based on parser from alleZo");
                ralretraFormat = new RalretraFormatScriptObject(alleZo.Parser);
            }
            else
            {
                _logger.Warn("Could not automatically create new instance of RalretraFormatter");
            }
        }
        _ralretraFormat = ralretraFormat;

        // Distinct keeps first occurrences, so defaults come first: defaults {A} with references
        // [B, A] give A, B.
        LoadScriptRuntime(_defaultReferences.Concat(references).Distinct(), variables, debugEnabled);
    }
    
    /// <summary>
    /// Sets the name only in this handler's scope, unlike SetGlobalVariable, which also writes the
    /// runtime globals.
    /// </summary>
    public void SetVariable(string variableName, object variable)
    {
        _scope.SetVariable(variableName, variable);
    }

    public void AddSearchPath(string path)
    {
        var searchPaths = _engine.GetSearchPaths();
        if (!searchPaths.Contains(path))
        {
            // The stored entry is made absolute against the process's current directory, not
            // against WorkingDirectory.
            searchPaths.Add(Path.GetFullPath(path));
            _engine.SetSearchPaths(searchPaths);
        }
    }

    public IEnumerable<string> GetSearchPaths()
    {
        return _engine.GetSearchPaths();
    }

    /// <summary>
    /// Reads from the scope only; a name that is not defined there throws.
    /// </summary>
    public object GetVariable(string variableName)
    {
        return _scope.GetVariable(variableName);
    }

    /// <summary>
    /// Runs the given text as Python source in the shared scope, so callers pass code such as
    /// "run()" for a function a loaded script defined. Errors are reported through ScriptError and
    /// not thrown.
    /// </summary>
    public void ExecuteMethod(string methodName)
    {
        if (_isTerminated)
        {
            _logger.Warn($"Tried to execute {methodName} despite {nameof(PythonScriptHandler)} being terminated");
            return;
        }

        _logger.Info("ExecuteMethod: " + methodName);
        try
        {
            _engine.Execute(methodName, _scope);
        }
        catch (SystemExitException e)
        {
            FireScriptError(e.Message);
        }
        catch (Exception e)
        {
            _logger.Error(e);
            NotifyScriptError(e);
        }

        _logger.Info("Ending ExecuteMethod: " + methodName);
    }

    /// <summary>
    /// Creates a new engine and scope with no extra references. It reuses this handler's services,
    /// variables dictionary, intervals, factory and diagnostics, with its own runner and
    /// statistics. Scripts are not reloaded and debugging is off. The formatter is rebuilt from the
    /// device, or stays null, because this handler's formatter is not passed on.
    /// </summary>
    public IRalretraScriptHandler Clone(ITestRunner runner, IStatistics statistics)
    {
        var clone = new PythonScriptHandler(null, _defaultReferences);

        clone.Init(new List<string>(),
                   _variables,
                   AlleZo,
                   ConsoleBuffer,
                   Dialogs,
                   FirmwareUpdate,
                   runner,
                   RalretraUtils,
                   LoginHandler,
                   SerialComPort,
                   SerialIo,
                   Samplers,
                   statistics,
                   Links,
                   _intervals,
                   _testFactory,
                   _cpms,
                   _scriptDiagnostics,
                   _languageSelector);

        // Keeps the clone's Dispose from clearing the dictionary and intervals it shares with its
        // source.
        clone._sharesState = true;
        return clone;
    }

    /// <summary>
    /// A second call returns at once. The flag is set first inside the try, so an exception partway
    /// through is logged and leaves the rest undone while the handler still counts as disposed.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _isDisposed = true;
            _isTerminated = true;
            Dialogs = null;
            AlleZo = null;
            TestRunner = null;
            FirmwareUpdate = null;
            RalretraUtils = null;
            SerialComPort = null;
            LoginHandler = null;
            Samplers = null;
            Links = null;
            _testFactory = null;
            SerialIo = null;
            _defaultReferences?.Clear();
            if (!_sharesState)
            {
                _variables?.Clear();
            }

            if (_options != null)
            {
                _options.Clear();
                _options = null;
            }

            if (!_sharesState)
            {
                _intervals?.Clear();
            }
            _intervals = null;

            if (_scope != null)
            {
                // Clear all variables set in code environment.
                var variableNames = _scope.GetVariableNames();
                foreach (var name in variableNames)
                {
                    _scope.RemoveVariable(name);
                }

                // IsAlive is bound to None after the removals, so the trace hook can no longer
                // call into this handler.
                DynamicScope.IsAlive = null;
                _scope = null;
            }

            if (_engine != null)
            {
                var globalScope = _engine.Runtime.Globals;
                var globalVariables = globalScope.GetVariableNames();

                // Clear all variables set in engine environment.
                // * Delete python modules.
                foreach (var name in globalVariables)
                {
                    // Do not try to remove __file__ and __name__ variables.
                    if (name.StartsWith("__")) continue;

                    // Warn if remove fails. (But continue!) 
                    if (!globalScope.RemoveVariable(name))
                        _logger.Warn($"Failed to remove variable: {name}");
                }

                // Runs after the globals are removed; the engine field is then dropped.
                _engine.Runtime.Shutdown();
                _engine = null;
            }
        }
        catch (Exception e)
        {
            _logger.Error($"An exception was raised during {nameof(PythonScriptHandler)}.{nameof(Dispose)}");
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Helper method for setting a global variable in current scripting engine
    /// </summary>
    /// <param name="variableName">Variable name</param>
    /// <param name="variable">Variable object</param>
    public void SetGlobalVariable(string variableName, object variable)
    {
        // Writes the runtime globals as well as the scope, so Dispose has to clear both places.
        _engine.Runtime.Globals.SetVariable(variableName, variable);
        SetVariable(variableName, variable);
    }

    internal void StopExternalDebugging()
    {
        // No-op unless debugging was enabled. Any result other than a Python True from ptvsd.close
        // is logged as a failure, and exceptions are logged rather than thrown.
        if (!_debugEnabled) return;
        try
        {
            if (_engine.Execute("ptvsd.close()", _scope) is not true)
            {
                _logger.Error("Failed to close ptvsd");
            }
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// checkIfTerminated calls this on every traced event. Once _isTerminated is set it returns
    /// false, and the hook raises sys.exit inside the running script.
    /// </summary>
    internal bool IsAlive(object frame, object e, object arg)
    {
        var shouldAbort = DebugInline;
        if (shouldAbort != null)
        {
            shouldAbort(frame, e, arg, _scope);
        }

        return !_isTerminated;
    }

    protected virtual void FireScriptError(string e)
    {
        ScriptError?.Invoke(this, e);
    }

    /// <summary>
    /// Installs the trace function. IsAlive is exposed in the scope as a delegate,
    /// checkIfTerminated is defined to call it and exit when it is false, and sys.settrace
    /// registers it. The hook returns itself so tracing continues into each new frame. The settrace
    /// source is only run after the definition, so the name resolves.
    /// </summary>
    protected virtual void EnableTerminatedCheck()
    {
        var script = _engine.CreateScriptSourceFromString("sys.settrace(checkIfTerminated)");
        DynamicScope.IsAlive = new Func<object, object, object, bool>(IsAlive);
        _engine.Execute(@"def checkIfTerminated(frame, event, arg):
            alive = IsAlive(frame, event, arg)
            if not (alive):
                sys.exit()
                
            return checkIfTerminated", _scope);
        try
        {
            script.Execute(_scope);
        }
        catch (ArgumentOutOfRangeException e)
        {
            // Log as error, but continue anyway!
            // Forgive this exception
            _logger.Error(e);
        }
    }

    /// <summary>
    /// Opens ptvsd for attaching and blocks in wait_for_attach between the two callbacks. Errors
    /// are logged, so the load still returns.
    /// </summary>
    private void WaitForExternalDebugger()
    {
        try
        {
            _engine.Execute("ptvsd.enable_attach(None)", _scope);

            WaitingForExternalDebugger?.Invoke();

            // external debug is enabled, wait for debugger to attach
            _engine.Execute("ptvsd.wait_for_attach()", _scope);

            ExternalDebuggerAttached?.Invoke();
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    private void SetCommandArguments(IEnumerable<string> commandArguments)
    {
        var sys = Python.GetSysModule(_engine);
        // sys.argv holds exactly the given strings, with no script name first: ["-v"] gives argv
        // ['-v'], and null gives an empty array.
        sys.SetVariable("argv", commandArguments?.ToArray() ?? new string[]{});
    }

    private void NotifyScriptError(Exception e)
    {
        var exceptionOperations = _engine?.GetService<ExceptionOperations>();
        string text = exceptionOperations?.FormatException(e);

        if (text != null)
        {
            // Hide irrelevant start.
            text = text.Replace("File \"<string>\", line 1, in <module>", "");

            // Format regular lines nicely.
            // Script searching for error uses Line and In to identify error line and method name.
            text = text.Replace(", line", "\r\nLine: ");
            text = text.Replace(", in", "\r\nIn: ");

            // (no space between outer exception and script file)
            text = text.Replace("  \r\n  File", "File");

            // Remove whitespace around.
            FireScriptError(text.Trim());
        }

        // IronPython does not understand KeyNotFound
        // Replace with KeyError.
        if (e is KeyNotFoundException)
        {
            FireScriptError($"KeyError: {e.Message}");
        }
        else
        {
            FireScriptError(e.Message);
        }
    }

    /// <summary>
    /// Path.Combine returns the second part unchanged when it is rooted, so absolute paths pass
    /// through. Without a working directory the path stays relative to the process's current
    /// directory.
    /// </summary>
    private string GetAbsolutePath(string relativePath)
    {
        if (WorkingDirectory == null) return relativePath;
        return Path.Combine(WorkingDirectory, relativePath);
    }
}
