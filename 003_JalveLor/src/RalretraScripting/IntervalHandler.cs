/*
 * Creates and tracks Interval loops for one device and stops them together. Each interval from Set
 * shares the handler's cancellation token, and its events are wired to the handler. A response
 * error or exception from any interval clears every interval before it is passed on. Completion of
 * the test suite and test-suite script errors also clear all intervals, and Dispose clears them
 * and then empties the collection.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using NLog;
using JalveLor.Linking;
using JalveLor.TestSuite;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.RalretraScripting;

public class IntervalHandler : IDisposable
{
    #region events

    public event EventHandler<RalretraElement> ResponseError;
    public event EventHandler<Exception> Exception;

    #endregion

    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// Intervals are removed from the bag only in Dispose; Clear only unsubscribes them and stops
    /// any that are running.
    /// </summary>
    private readonly ConcurrentBag<Interval> _items;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private IAlleZo _device;
    private bool _isDisposed;

    public IntervalHandler(IAlleZo device, TestSuite.TestSuite testSuite, CancellationToken cancellationToken)
    {
        _cancellationToken = cancellationToken;
        _items = new ConcurrentBag<Interval>();
        _device = device;
        testSuite.ScriptError += TestSuiteScriptError;
        testSuite.TestSuiteDidComplete += TestSuiteTestSuiteDidComplete;
    }

    /// <summary>
    /// By default a non-Ok response stops the interval and the request timeout is 300 ms; the
    /// interval is already started when it is returned.
    /// </summary>
    public Interval Set(string request, int delayMs, bool breakOnResponseNotOk = true, int timeoutMs = 300, INode node = null)
    {
        var interval =
            new Interval(_device, request, delayMs, breakOnResponseNotOk, timeoutMs, _cancellationToken, node);
        interval.Exception += IntervalException;
        interval.ResponseError += IntervalResponseError;
        interval.Stopped += IntervalStopped;
        _items.Add(interval);
        interval.Start();
        return interval;
    }

    public void Clear()
    {
        foreach (var interval in _items)
        {
            try
            {
                // A failure while stopping one interval is logged, so the remaining intervals
                // still get cleared.
                ClearInterval(interval);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        _device = null;
        Clear();
        while (_items.TryTake(out _))
        {
        }
    }

    private void TestSuiteTestSuiteDidComplete(object sender, TestSuiteCompletedArgs e)
    {
        Clear();
    }

    private void TestSuiteScriptError(object sender, TestSuiteScriptErrorArgs e)
    {
        Clear();
    }

    private void IntervalStopped(object sender, EventArgs e)
    {
        ClearInterval(sender as Interval);
    }

    /// <summary>
    /// Unsubscribes first, so stopping the interval does not call back into IntervalStopped.
    /// </summary>
    private void ClearInterval(Interval interval)
    {
        if (interval != null)
        {
            interval.Exception -= IntervalException;
            interval.ResponseError -= IntervalResponseError;
            interval.Stopped -= IntervalStopped;
            if (interval.IsRunning)
            {
                interval.Stop();
            }
        }
    }

    private void IntervalResponseError(object sender, RalretraElement e)
    {
        // Every interval is stopped before the error is passed on, and exceptions from subscribers
        // are swallowed.
        Clear();
        try
        {
            ResponseError?.Invoke(sender, e);
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void IntervalException(object sender, Exception e)
    {
        Clear();
        try
        {
            Exception?.Invoke(sender, e);
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
