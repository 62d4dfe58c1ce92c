namespace JalveLor.TestSuite;


/// <summary>
/// Defines a task handle to a test suite.
/// </summary>
public class TestExecutionHandle
{
    private readonly TestSuite _suite;
    private readonly CancellationTokenSource _cancel = new();
    private readonly object _threadLock = new();

    /// <summary>
    /// Instantiates a test suite bundle handle
    /// </summary>
    /// <param name="suite">Parent <see cref="TestSuite"/></param>
    /// <param name="timeout">Timeout value in milli seconds.</param>
    public TestExecutionHandle(TestSuite suite, int timeout)
    {
        _suite = suite;
        // Subscriptions are never removed, so the suite keeps this handle reachable for its own
        // lifetime.
        _suite.TestSuiteDidComplete += SuiteTestSuiteDidComplete;
        _suite.ScriptError += SuiteScriptError;
        Timeout = timeout;

        // A positive timeout starts a background watchdog that marks the handle complete with an
        // error when time runs out.
        if (timeout > 0)
        {
            Task.Run(() =>
            {
                try
                {
                    Wait(timeout);
                }
                catch (Exception)
                {
                    // Exit thread.
                }
            });
        }
    }

    /// <summary>
    /// Error-only handle with no suite: it is finished at once, and members that touch the suite
    /// throw a NullReferenceException.
    /// </summary>
    private TestExecutionHandle(Exception error)
    {
        Error = error?.Message ?? "Unknown error";

        if (Error != null && Error.Length > 64)
        {
            // Message cut to 64 characters plus an ellipsis, e.g. 100 characters become 67.
            Error = Error[0.. 64] + "...";
        }

        _cancel.Cancel();
    }

    /// <summary>
    /// Fires when test suite finishes successfully.
    /// </summary>
    public event EventHandler OnFinished;

    /// <summary>
    /// Name of the currently executing test case.
    /// May be <see cref="string.Empty"/> if complete.
    /// </summary>
    public string ExecutingTest => _suite?.TestRunner?.CurrentTestCase.Name ?? string.Empty;

    /// <summary>
    /// Completed either successfully or with an error.
    /// </summary>
    public bool Finished => _cancel.IsCancellationRequested;

    /// <summary>
    /// A error message where you can end up if something goes wrong.
    /// </summary>
    public string Error {get; private set;}

    /// <summary>
    /// Command batch run successfully.
    /// Test result may still fail even if 'Success == true'.
    /// To check for failure refer to '<see cref="TestCaseResult.Failed"/>':
    /// </summary>
    public bool Success => Finished && string.IsNullOrWhiteSpace(Error);

    /// <summary>
    /// Get current timeout value.
    /// </summary>
    public int Timeout { get; private set; }
    
    /// <summary>
    /// Fail a bundle handle with an error.
    /// </summary>
    /// <param name="error">The source error.</param>
    /// <returns>A new <see cref="TestExecutionHandle"/>.</returns>
    public static TestExecutionHandle Fail(Exception error)
    {
        return new TestExecutionHandle(error);
    }

    /// <summary>
    /// Abort execution at once.
    /// </summary>
    public void Abort()
    {
        _suite.TestRunner.Terminate("Terminated.");
    }

    /// <summary>
    /// Hold execution sequence until complete.
    /// </summary>
    /// <param name="timeout">Milli second timeout.</param>
    /// <returns><see langword="true"/> if complete sucessfully. <see langword="false"/> otherwise.</returns>
    public bool Wait(int timeout)
    {
        var remainingTime = timeout;
        var interval = 100;
        // Zero means wait with no limit; a negative timeout exits the loop at once and reports a
        // timeout.
        var hasTimeout = timeout != 0;

        if (Finished)
        {
            return Success;
        }

        Task.Run(async () =>
        {
            // Polls every 100 ms, so completion is noticed up to one interval late and the timeout
            // overshoots by the same amount.
            while (!_cancel.IsCancellationRequested && (!hasTimeout || remainingTime > 0))
            {
                await Task.Delay(interval);

                if (hasTimeout) remainingTime -= interval;
            }

            if (!Finished)
            {
                // The timeout becomes the Error, so Success is false after a timeout.
                SignalComplete($"Bundle did not finish within {timeout} ms.");
            }
        }).Wait();
        
        return Success;
    }

    /// <summary>
    /// Fires when test suite finishes successfully with test failure or finished flawlessly.
    /// </summary>
    /// <param name="sender">Source of event</param>
    /// <param name="e">Args</param>
    private void SuiteTestSuiteDidComplete(object sender, TestSuiteCompletedArgs e)
    {
        // Is test case considered failed?
        var error = string.Empty;

        // A failed test result counts as an error, which makes Success false.
        if (_suite.LatestTestResult.Failed)
        {
            error = $"'{_suite.LatestTestResult.Parent.Name ?? "Test"}' failed, {_suite.LatestTestResult.FailMessage}";
        }
        
        SignalComplete(error);
    }

    private void SuiteScriptError(object sender, TestSuiteScriptErrorArgs e)
    {
        SignalComplete(e.Message);
    }

    private void SignalComplete(string error)
    {
        lock (_threadLock)
        {
            // Only the first completion, whether by suite, script error or timeout, sets Error and
            // fires OnFinished; later calls return here.
            if (_cancel.IsCancellationRequested)
            {
                return;
            }

            Error = error;
            _cancel.Cancel();

            try
            {
                // Handler exceptions are swallowed so the handle still counts as finished.
                OnFinished?.Invoke(this, new EventArgs());
            }
            catch (Exception)
            {
                // fall through intentionally.
            }
        }

        // Outside the lock so that termination, which may raise further events, cannot block on
        // this handle.
        if (_suite.TestRunner.Running)
        {
            try
            {
                _suite.TestRunner.Terminate(error);
            }
            catch (Exception)
            {
                // fall through intentionally.
            }
        }
    }
}
