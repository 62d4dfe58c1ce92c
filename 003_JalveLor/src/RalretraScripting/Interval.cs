/*
 * Sends one request again and again on a background task, to a node when one is given and
 * otherwise to the device, until cancelled. Start launches a loop that sends, waits Delay
 * milliseconds and repeats. Stop cancels a local token source, which is linked with the caller's
 * token, and waits for the loop to end. When BreakOnResponseNotOk is set, a non-Ok response ends
 * the loop and raises ResponseError; other exceptions are raised through Exception and the loop
 * goes on. Exceptions thrown by subscribers are logged and kept out of the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using JalveLor.Linking;
using JalveLor.TestSuite;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;

namespace JalveLor.RalretraScripting;

public class Interval
{
    public event EventHandler Stopped;
    public event EventHandler<RalretraElement> ResponseError;
    public event EventHandler<Exception> Exception;

    private readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// _cancelLocal lets Stop end this interval alone; _cancelGlobal is also cancelled when the
    /// caller's token is.
    /// </summary>
    private readonly CancellationTokenSource _cancelGlobal;
    private readonly CancellationTokenSource _cancelLocal;
    private readonly IAlleZo _device;
    private readonly string _identifier;
    private readonly INode _node;

    /// <summary>
    /// True only within the loop's own async flow, so Stop can tell whether an event handler
    /// running on the loop has called it.
    /// </summary>
    private readonly AsyncLocal<bool> _onLoop = new AsyncLocal<bool>();

    private Task _task;

    public Interval(
        IAlleZo device,
        string ralretraRequest,
        int delay,
        bool breakOnResponseNotOk,
        int requestTimeout,
        CancellationToken cancel,
        INode node = null
    )
    {
        _cancelLocal = new CancellationTokenSource();
        _cancelGlobal = CancellationTokenSource.CreateLinkedTokenSource(cancel, _cancelLocal.Token);
        _device = device;
        _node = node;
        RequestTimeout = requestTimeout;
        RalretraRequest = ralretraRequest;
        BreakOnResponseNotOk = breakOnResponseNotOk;
        Delay = delay;

        // Used only in log lines; with a node, ' Type, Name' of the node is appended after the
        // request text.
        _identifier = RalretraRequest ?? "";
        if (_node != null)
        {
            _identifier += $" {_node.Type}, {_node.Name}";
        }
    }

    public bool IsRunning { get; private set; }
    public int RequestTimeout { get; }
    public int Delay { get; }
    public string RalretraRequest { get; }
    public bool BreakOnResponseNotOk { get; }

    public void Start()
    {
        try
        {
            _logger.Info("Starting interval for: " + _identifier);
            _task = Task.Run(async () =>
            {
                IsRunning = true;
                _onLoop.Value = true;
                while (!_cancelGlobal.IsCancellationRequested)
                {
                    try
                    {
                        // Uses the linked token, so either Stop or the caller's cancellation
                        // aborts a pending send.
                        var response =
                            await (_node ?? _device).SendAsync(RalretraRequest, _cancelGlobal.Token, RequestTimeout);
                        // With BreakOnResponseNotOk false, non-Ok responses are ignored and the
                        // loop continues.
                        if (response.ResponseResult != ResponseResult.Ok && BreakOnResponseNotOk)
                        {
                            // IsRunning is cleared before the event, so a Stop call made from a
                            // handler does not also raise Stopped.
                            IsRunning = false;
                            FireResponseError(response);
                            return;
                        }
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation during a send ends the loop; Stop then clears IsRunning and
                        // raises Stopped.
                        return;
                    }
                    catch (Exception e)
                    {
                        // Other failures are reported, and the loop keeps going after the usual
                        // delay.
                        FireException(e);
                    }

                    if (!_cancelGlobal.IsCancellationRequested)
                    {
                        // A cancel during this wait ends the task as cancelled, and Stop catches
                        // the resulting TaskCanceledException.
                        await Task.Delay(Delay, _cancelGlobal.Token);
                    }
                }

                _logger.Trace("End of interval loop for interval: " + _identifier);
            }, _cancelGlobal.Token);
        }
        catch (TaskCanceledException)
        {
            // Nothing to do
        }
    }

    public void Stop()
    {
        _logger.Info("Stopping interval for: " + _identifier);
        // Only the first Stop cancels and waits; later calls go straight to the IsRunning check.
        if (!_cancelLocal.IsCancellationRequested)
        {
            _cancelLocal.Cancel();
            try
            {
                // Blocks until the loop exits. Called from inside a ResponseError or Exception
                // handler on the loop's own task, it does not wait, since the loop ends on its own.
                if (!_onLoop.Value)
                {
                    _task.GetAwaiter().GetResult();
                }
            }
            catch (TaskCanceledException)
            {
                // Nothing to do
            }
        }

        // Stopped is raised only while IsRunning is set, so a loop that already ended on a bad
        // response does not also report Stopped.
        if (IsRunning)
        {
            IsRunning = false;
            FireStopped();
        }
    }

    private void FireResponseError(RalretraElement response)
    {
        try
        {
            ResponseError?.Invoke(this, response);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    private void FireException(Exception x)
    {
        try
        {
            Exception?.Invoke(this, x);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    private void FireStopped()
    {
        try
        {
            Stopped?.Invoke(this, null);
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }
}
