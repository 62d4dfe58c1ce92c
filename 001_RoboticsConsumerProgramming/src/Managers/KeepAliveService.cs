/*
 * Sends a keep-alive to the device every 30 seconds from a background loop, but only while the
 * device is connected and no firmware update is running. Messenger messages set and clear the
 * firmware-update flag. The loop stops when its token is cancelled, either by a new Start or by
 * Dispose.
 */
using CommunityToolkit.Mvvm.Messaging;
using NLog;
using Robotics.ConsumerProgramming.Messages;

namespace Robotics.ConsumerProgramming.Managers;

public class KeepAliveService : IDisposable
{
    private readonly AlleZoService _alleZoService;
    private readonly Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    private readonly TimeSpan _keepAliveInterval = TimeSpan.FromSeconds(30);
    private CancellationTokenSource _cancellationTokenSource = new();

    /// <summary>
    /// Written by the messenger handlers and read by the background loop, which skips the
    /// keep-alive while it is true.
    /// </summary>
    private bool _firmwareUpdateOnGoing = false;

    public KeepAliveService(AlleZoService alleZoService)
    {
        _alleZoService = alleZoService;
        WeakReferenceMessenger.Default.Register<KeepAliveService, FirmwareUpdateEndedMessage>(this, FirmwareUpdateEndedHandler);
        WeakReferenceMessenger.Default.Register<KeepAliveService, FirmwareUpdateStartedMessage>(this, FirmwareUpdateStartedHandler);
    }

    private void FirmwareUpdateEndedHandler(KeepAliveService recipient, FirmwareUpdateEndedMessage message)
    {
        _firmwareUpdateOnGoing = false;
    }

    private void FirmwareUpdateStartedHandler(KeepAliveService recipient, FirmwareUpdateStartedMessage message)
    {
        _firmwareUpdateOnGoing = true;
    }

    public void Start()
    {
        // Calling Start again ends the earlier loop before starting a new one, so only the latest
        // loop keeps sending.
        if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
        {
            _cancellationTokenSource.Cancel(); // Cancel any existing polling
        }

        _cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = _cancellationTokenSource.Token;

        // Start a new polling operation in a fire-and-forget manner
        Task.Run(async () =>
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Check if both device is rediness and there is no firmware update ongoing
                    if (_alleZoService.ConnectionStatus == JalveLor.AlleZo.AlleZoConnectionStatus.Connected
                        && !_firmwareUpdateOnGoing)
                    {
                        _logger.Trace("KeepAliveService Sending keep alive message");
                        await _alleZoService.SendKeepAlive();
                    }
                }
                catch (Exception e)
                {
                    // A failed send is logged, and the loop continues with the next delay.
                    _logger.Error(e);
                }
                finally
                {
                    try
                    {
                        // The delay runs after every pass, whether or not a message was sent. When
                        // the token is cancelled the delay ends early, and the while test then
                        // stops the loop.
                        await Task.Delay(_keepAliveInterval, cancellationToken);
                    }
                    catch (TaskCanceledException)
                    {
                        // Ignore canceled task exception as it's expected when the app closes
                    }
                }
            }
        }, cancellationToken);
    }

    public void Dispose()
    {
        WeakReferenceMessenger.Default.Unregister<FirmwareUpdateStartedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<FirmwareUpdateEndedMessage>(this);
        // Ends the current loop at its next delay or loop test.
        _cancellationTokenSource.Cancel();
    }
}
