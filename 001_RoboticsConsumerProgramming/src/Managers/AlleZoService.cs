/*
 * Keeps one AlleZo and repeatedly probes every available serial port with a fresh Transceiver
 * until a port opens as Connected or discovery is cancelled. Connection events from the AlleZo
 * drive the rest. A Connected event builds the mower interface, initializes the login handler with
 * it and creates the device query used by GetDeviceState. A NotConnected event closes the AlleZo.
 * In both cases the status is rebroadcast through WeakReferenceMessenger. While a firmware update
 * is signalled through the messenger, connection events are dropped entirely, and the mower query
 * methods rely on the interface built by the Connected handling.
 */
using System.IO.Ports;

using JalveLor.Protocols.Creators;
using JalveLor.Statistics;
using JalveLor.AlleZo;
using JalveLor.RalretraParser;
using JalveLor.SerialComWrapper;
using JalveLor.Interfaces;
using JalveLor.Robotics;
using JalveLor.Robotics.MowerInterface;
using Robotics.ConsumerProgramming.Helpers;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Messages;
using Robotics.ConsumerProgramming.Models;
using CommunityToolkit.Mvvm.Messaging;
using Parity = System.IO.Ports.Parity;
using StopBits = System.IO.Ports.StopBits;

namespace Robotics.ConsumerProgramming.Managers;

/// <summary>
/// Owns the single AlleZo, scans serial ports for a mower and builds the mower interface once a
/// connection comes up.
/// </summary>
public class AlleZoService : IDisposable
{
    private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Handed to the AlleZo at construction, but only initialized with a mower interface after a
    /// connection, in SetupMowerInterfaceAsync.
    /// </summary>
    private readonly RoboticsLoginHandler _loginHandler = new();
    private readonly AlleZo _alleZo;
    private readonly IComPortEnumerator _comPortEnumerator;

    /// <summary>
    /// Null until SetupMowerInterfaceAsync has run after a Connected event, and the mower query
    /// methods below dereference it directly, so they need an established connection.
    /// </summary>
    private IMower? MowerInterface { get; set; }

    private readonly ISettings _settings;

    /// <summary>
    /// Replaced on every StartDiscover call; cancelling it stops the discovery loop at its next
    /// condition check or delay.
    /// </summary>
    private CancellationTokenSource _discoverTokenSource;
    /// <summary>
    /// True between the firmware update started and ended messages, so connection status events are
    /// neither acted on nor rebroadcast.
    /// </summary>
    private bool _ignoreConnectionChanged = false;

    /// <summary>
    /// Built together with the mower interface; it is null before the first connection and
    /// GetDeviceState passes it on as it is.
    /// </summary>
    RoboticsDeviceQuery? _queryable;

    public AlleZoService(IComPortEnumerator comPortEnumerator, ISettings settings)
    {
        _comPortEnumerator = comPortEnumerator;
        _settings = settings;
        // The AlleZo is created without serial IO; OpenAlleZoAsync supplies it through Init before
        // each open attempt.
        _alleZo = new AlleZo(null, _loginHandler, new RoboticsConfigurationHandler());
        
        // The registrations are weak, so the messenger alone does not keep this service alive;
        // Dispose unregisters both message types.
        WeakReferenceMessenger.Default.Register<AlleZoService, FirmwareUpdateEndedMessage>(this, FirmwareUpdateEndedHandler);
        WeakReferenceMessenger.Default.Register<AlleZoService, FirmwareUpdateStartedMessage>(this, FirmwareUpdateStartedHandler);
        
        _alleZo.ConnectionStatusChanged += AlleZoOnConnectionStatusChanged;
    }

    public void StartDiscover()
    {
        _logger.Info("Starting discover");
        
        // An earlier discovery source that has not been cancelled is cancelled and disposed before
        // the replacement is created.
        if (_discoverTokenSource is { IsCancellationRequested: false })
        {
            _discoverTokenSource.Cancel();
            _discoverTokenSource.Dispose();
        }
        _discoverTokenSource = new CancellationTokenSource();
        
        Task.Run(async () =>
        {
            // The token is read from the field once the task starts. The loop then ends when that
            // token is cancelled or a port reports Connected.
            var token = _discoverTokenSource.Token;
            var connectionStatus = AlleZoConnectionStatus.NotConnected;
            try
            {
                while (!token.IsCancellationRequested && !(connectionStatus == AlleZoConnectionStatus.Connected))
                {
                    // The port list is enumerated again on every pass, so a mower plugged in later
                    // is picked up on a following iteration.
                    var ports = _comPortEnumerator.GetAvailableComPorts();
                    
                    foreach (var port in ports)
                    {
                        _logger.Debug("Searching for mower on port: " + port);
                        // Each port gets a new Transceiver at 115200 baud, no parity, 8 data bits
                        // and one stop bit, and the last argument tells it whether the platform is
                        // Windows.
                        var transceiver = new Transceiver(
                            115200, Parity.None, 8, StopBits.One, false,
                            new byte[]{0x02, 0x12, 0x01, 0x80, 0x4D, 0x03 },
                            _comPortEnumerator, _settings.GetPlatform() == Enums.Platform.Windows);
                        
                        // The same transceiver serves as both the serial IO and the serial port,
                        // and the port name selects which port it opens.
                        connectionStatus = await OpenAlleZoAsync(transceiver, transceiver, port);

                        if (connectionStatus == AlleZoConnectionStatus.Connected)
                        {
                            _logger.Info("Connected to port " + port);
                            // The break leaves only the port loop. The 500 ms delay still runs
                            // once more before the while condition sees Connected and ends the
                            // task.
                            break;
                        }
                    }

                    // Cancelling during this delay throws TaskCanceledException, which is logged
                    // as an ordinary cancellation rather than as an error.
                    await Task.Delay(500, token);
                }
            }
            catch (TaskCanceledException)
            {
                _logger.Info("Discover cancelled");
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error during discover");
            }
            finally
            {
                _logger.Trace("Exiting discover task");
            }
        });
    }

    public void Dispose()
    {
        // The handler is unhooked before the AlleZo is disposed, so any status change raised
        // during disposal is not handled here.
        _alleZo.ConnectionStatusChanged -= AlleZoOnConnectionStatusChanged;
        _discoverTokenSource?.Cancel();
        _alleZo.Dispose();
        WeakReferenceMessenger.Default.Unregister<FirmwareUpdateStartedMessage>(this);
        WeakReferenceMessenger.Default.Unregister<FirmwareUpdateEndedMessage>(this);
    }

    public Task<AlleZoConnectionStatus> OpenAlleZoAsync(
        ISerialIO serialIo,
        ISerialComPort serialPort = null,
        string? portName = null)
    {
        // Init is called on every attempt, so each port probe reuses the single AlleZo with the
        // new transceiver.
        _alleZo.Init(serialIo, serialPort);

        // Without a port name, the serial IO keeps whatever state Init gave it.
        if (!String.IsNullOrEmpty(portName))
        {
            _alleZo.SerialIo.Init(portName);
        }

        // The returned task yields the status of this open attempt. The Connected event handled
        // below is a separate path raised by the AlleZo itself.
        return _alleZo.OpenAsync(new SeltedorCreator());
    }

    public IAlleZo GetAlleZo() => _alleZo;
    public AlleZoConnectionStatus ConnectionStatus => _alleZo.ConnectionStatus;
    public DeviceState GetDeviceState() => DeviceState.Create(_alleZo, _queryable, null);

    public async Task<MowerInfo?> GetMowerInfoAsync()
    {
        // Missing values fall back to 0 for serial, type and variant, and to false for the classic
        // flag, so the query does not fail on a null.
        var serialNumber = (await MowerInterface.MowerInfo.GetSerialNumber(false)) ?? 0;
        var mainBoardInfo = MowerInterface.MowerInfo.MainBoardComponentInfo;
        // The board collection is built from the link host's current nodes. BoardTypes keeps each
        // board type name once, through Distinct.
        var mowerBoards = await MowerInterface.GetMowerBoardCollection(_alleZo.LinkHost.Nodes.Select(x =>
            new MowerNode(x)));
        var deviceType = (await mainBoardInfo.GetDeviceType(true)) ?? 0;
        var deviceVariant = (await mainBoardInfo.GetDeviceVariant(true)) ?? 0;

        var swVersion = await GetSoftwarePackageVersion();

        bool isClassicModel = false;
        // The classic-model flag is read only from the G3 mainboard component; any other mainboard
        // type reports IsClassic as false.
        if (MowerInterface.MowerInfo.MainBoardComponentInfo is JalveLor.Robotics.MowerInterface.G3.Components.MainboardComponent
            mainBoardG3)
        {
            isClassicModel = (await mainBoardG3.GetIsClassicModel(true)) ?? false;
        }

        return new MowerInfo()
        {
            SerialNumber = serialNumber, DeviceType = deviceType, DeviceVariant = deviceVariant,
            BoardTypes = mowerBoards.Select(b => b.BoardType.ToString()).Distinct().ToList(),
            IsClassic = isClassicModel, SoftwarePackageVersion = swVersion
        };
    }

    public async Task SendKeepAlive()
    {
        // If the mower has no status component, the keep-alive is skipped without error.
        if(MowerInterface.MowerStatus != null)
        {
            await MowerInterface.MowerStatus.KeepAlive();
        }
    }
    /// <summary>
    /// These pass-throughs let TestSuiteService pause and resume connection auto-detection around a
    /// firmware run.
    /// </summary>
    public void DisableAutoDetectConnected() => _alleZo.DisableAutoDetectConnected();
    public void EnableAutoDetectConnected() => _alleZo.EnableAutoDetectConnected();
    public void FirmwareUpdateWillBegin() => _alleZo.FirmwareUpdateWillBegin();
    public void FirmwareUpdateDidEnd() => _alleZo.FirmwareUpdateDidEnd();

    public async Task<string?> GetSoftwarePackageVersion()
    {
        // Sends with no cancellation and 300 as the last SendAsync argument. Any result other than
        // Ok yields null.
        var response = await _alleZo.SendAsync("System.GetSwPackageVersionString()", CancellationToken.None, 300);
        
        if (response.ResponseResult == ResponseResult.Ok)
        {
            var swPackageVersion = response["swPackageVersion"].ToString();

            // A reply that is empty or equals the one-character marker tested here is reported as
            // null instead of as a version string.
            return swPackageVersion == "\u0004" || string.IsNullOrEmpty(swPackageVersion) ? null : swPackageVersion;
        }
        return null;
    }

    public async Task<string?> GetPinSecurityCodeAsync()
    {
        return (await MowerInterface.Security.GetPinSecurityCode()).SecurityCode;
    }

    public async Task<byte?> GetCurrentBatteryPercentAsync()
    {
        return await MowerInterface.MowerStatus.GetBatteryPercent(true);
    }

    /// <summary>
    /// async void event handler: the raiser does not observe exceptions, so setup errors are
    /// caught and logged here.
    /// </summary>
    private async void AlleZoOnConnectionStatusChanged(object? sender, AlleZoConnectionStatus status)
    {
        // During a firmware update the handler returns here, so neither setup, close nor the
        // status message happens.
        if(_ignoreConnectionChanged) return;
        switch (status)
        {
            case AlleZoConnectionStatus.Connected:
                try
                {
                    // Even when setup throws, execution continues to the broadcast below, so
                    // listeners receive Connected with MowerInterface left as it was.
                    await SetupMowerInterfaceAsync();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Error setting up mower interface");
                }
                break;
            case AlleZoConnectionStatus.NotConnected:
                // A lost connection only closes the AlleZo; discovery is not restarted by this
                // handler.
                _alleZo.Close();
                break;
        }
        
        // Every status that passes the firmware-update check is rebroadcast, including values
        // other than Connected and NotConnected.
        WeakReferenceMessenger.Default.Send(new AlleZoConnectionStatusMessage(status));
    }

    private async Task SetupMowerInterfaceAsync()
    {
        var helper = new MowerInterfaceHelper(_alleZo, _alleZo.Parser, CancellationToken.None);

        // The helper's delegates become the interface's way to send commands and to test whether a
        // command exists or can run; 5000 and false are passed through unchanged.
        MowerInterface = await MowerInitializer.InitializeMower(
            _alleZo,
            helper.Send,
            helper.MowerInterfaceCommandExistsMethod,
            helper.MowerInterfaceCanExecuteCommand,
            5000, 
            false);
        
        // The login handler and the device query are rebuilt on each connection, so both refer to
        // the newest mower interface.
        _loginHandler.Init(MowerInterface);
        
        _queryable = new RoboticsDeviceQuery(MowerInterface, _alleZo, _loginHandler);
    }

    private void FirmwareUpdateStartedHandler(AlleZoService recipient, FirmwareUpdateStartedMessage message)
    {
        // The recipient argument is this same instance; only the flag read by
        // AlleZoOnConnectionStatusChanged changes.
        _ignoreConnectionChanged = true;
    }

    private void FirmwareUpdateEndedHandler(AlleZoService recipient, FirmwareUpdateEndedMessage message)
    {
        _ignoreConnectionChanged = false;
    }
}
