/*
 * Starts the search for a mower, using either the demo mower or real device discovery. It also
 * reacts to connection status messages. A Connected status is passed to ConnectionStatusChanged,
 * and losing an established connection navigates to the home page. It stops listening to all three
 * messages once a firmware update starts or the device is ready to disconnect.
 */
using CommunityToolkit.Mvvm.Messaging;
using JalveLor.AlleZo;
using Robotics.ConsumerProgramming.DemoMower;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Messages;

namespace Robotics.ConsumerProgramming.Managers;

/// <summary>
/// Service to manage the connection to the mower device. Also responsible for navigating to the home page when the device is connected.
/// </summary>
public class MowerConnectionService : IDisposable
{
    
    private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    
    private readonly AlleZoService _alleZoService;
    private readonly DemoMowerService _demoMowerService;
    private readonly NavigationService _navigationService;

    /// <summary>
    /// Holds the last status received, which each new message is compared against to detect a lost
    /// connection.
    /// </summary>
    private AlleZoConnectionStatus connectionStatus = AlleZoConnectionStatus.NotConnected;

    public MowerConnectionService(AlleZoService alleZoService, DemoMowerService demoMowerService, NavigationService navigationService)
    {
        _alleZoService = alleZoService;
        _demoMowerService = demoMowerService;
        _navigationService = navigationService;
        WeakReferenceMessenger.Default.Register<MowerConnectionService, AlleZoConnectionStatusMessage>(this, AlleZoConnectedMessageHandler);
        WeakReferenceMessenger.Default.Register<MowerConnectionService, FirmwareUpdateStartedMessage>(this, FirmwareStartedMessageHandler);
        WeakReferenceMessenger.Default.Register<MowerConnectionService, ReadyToDisconnectDeviceMessage>(this, ReadyToDisconnectDeviceHandler);
    }

    private void ReadyToDisconnectDeviceHandler(MowerConnectionService recipient, ReadyToDisconnectDeviceMessage message)
    {
        // After unregistering, later status messages neither navigate nor notify.
        Dispose();
    }

    private void FirmwareStartedMessageHandler(MowerConnectionService recipient, FirmwareUpdateStartedMessage message)
    {
        Dispose();
    }

    public Action<AlleZoConnectionStatus> ConnectionStatusChanged { get; set; }
    
    public async Task SearchForMowerAsync()
    {
        // Start searching again
        if (_demoMowerService.Available)
        {
            _logger.Debug("Seraching for DemoMower");
            await _demoMowerService.OpenDemoMowerAsync();
        }
        else
        {
            _logger.Info("Start searching for mower");
            _alleZoService.StartDiscover();
        }
    }
    
    private void AlleZoConnectedMessageHandler(MowerConnectionService recipient, AlleZoConnectionStatusMessage message)
    {

        // Navigation happens only on a change from Connected to another status, for example
        // Connected followed by NotConnected. A status other than Connected that arrives while not
        // connected does nothing.
        if (connectionStatus == AlleZoConnectionStatus.Connected && message.Status != AlleZoConnectionStatus.Connected)
        {
            _navigationService.NavigateTo(NavigationUriHelper.HomePage);
        }
        else if (message.Status == AlleZoConnectionStatus.Connected)
        {
            // Fires for every Connected message, including repeats, and needs a handler assigned
            // because it is called without a null check.
            ConnectionStatusChanged(AlleZoConnectionStatus.Connected);
        }
        
        // Updated after the checks, so that they compare against the previous status.
        connectionStatus = message.Status;
    }
    
    public void Dispose()
    {
        WeakReferenceMessenger.Default.Unregister<AlleZoConnectionStatusMessage>(this);
        WeakReferenceMessenger.Default.Unregister<FirmwareUpdateStartedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<ReadyToDisconnectDeviceMessage>(this);
    }
}
