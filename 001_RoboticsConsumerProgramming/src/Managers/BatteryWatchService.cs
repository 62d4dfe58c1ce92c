/*
 * Polls the device battery on a background loop and broadcasts a LowBatteryMessage through the
 * default WeakReferenceMessenger whenever a reading is below 50. Start launches the loop, which
 * runs until the shared cancellation token source is cancelled. Stop, the
 * FirmwareUpdateStartedMessage handler and Dispose each cancel that source and clear the running
 * flag. The loop also keeps the latest low reading in LowBatteryLevel so a page opened later can
 * read it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Robotics.ConsumerProgramming.Messages;
using NLog;

namespace Robotics.ConsumerProgramming.Managers
{
    public class BatteryWatchService : IDisposable
    {
        /// <summary>
        /// The delay starts after each read finishes, so readings are 15000 ms apart plus however
        /// long the read takes.
        /// </summary>
        private const int _batteryCheckIntervalMs = 15000;        
        private readonly AlleZoService _alleZoService;
        private bool _isRunning;
        private readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The loop assigns a fresh source when it starts, and Stop cancels whatever this field
        /// holds at that moment.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public BatteryWatchService(AlleZoService alleZoService)
        {
            _alleZoService = alleZoService;
            _cancellationTokenSource = new CancellationTokenSource();
            
            // This registration lets a starting firmware update halt polling, and Dispose removes
            // it again.
            WeakReferenceMessenger.Default.Register<BatteryWatchService, FirmwareUpdateStartedMessage>(this, OnFirmwareUpdateStarted);
        }

        /// <summary>
        /// The level of the latest low battery report, for a page opened by it.
        /// </summary>
        public byte? LowBatteryLevel { get; private set; }

        public void Start()
        {
            if (_isRunning)
            {
                _logger.Debug($"{nameof(BatteryWatchService)} is already running.");
                return;
            }
            
            Stop();
            _isRunning = true;
            Task.Run(async () =>
            {
                _cancellationTokenSource = new CancellationTokenSource();
                while (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    try
                    {
                        var batteryLevel = await _alleZoService.GetCurrentBatteryPercentAsync();
                        _logger.Debug($"{nameof(BatteryWatchService)} - Current battery percent: {batteryLevel}");
                        // Every pass with a low reading sends a new message. For example, a
                        // battery at 40 is reported again about every 15 seconds until it reaches
                        // 50.
                        if (batteryLevel < 50)
                        {
                            LowBatteryLevel = (byte)batteryLevel;
                            WeakReferenceMessenger.Default.Send(new LowBatteryMessage((byte)batteryLevel));
                        }

                    }
                    catch (TaskCanceledException)
                    {}
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"{nameof(BatteryWatchService)} - Failed to read battery percent");
                    }
                    finally
                    {
                        try
                        {
                            // Passing the token ends the wait as soon as cancellation is requested
                            // instead of after the full period. The swallowed exception lets the
                            // while condition see the cancellation and exit.
                            await Task.Delay(_batteryCheckIntervalMs, _cancellationTokenSource.Token);
                        }
                        catch (TaskCanceledException)
                        {}
                    }
                }

                // Clears the running flag once the loop ends, so a later Start call can launch a
                // new loop.
                Stop();
            });
        }

        private void Stop()
        {
            _cancellationTokenSource.Cancel();
            _isRunning = false;
        }
        
        private void OnFirmwareUpdateStarted(BatteryWatchService recipient, FirmwareUpdateStartedMessage message)
        {
            _logger.Debug($"FirmwareUpdateStartedMessage event received");
            // Only acts while a loop is marked running, so a message arriving while idle is just
            // logged.
            if (_isRunning)
            {
                _logger.Debug("Canceling battery watch job");
                Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            WeakReferenceMessenger.Default.Unregister<FirmwareUpdateStartedMessage>(this);
        }
    }
}
