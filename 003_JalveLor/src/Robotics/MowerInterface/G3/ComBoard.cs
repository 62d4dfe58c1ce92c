/*
 * Wraps the mower's communication board: wireless link status, signal quality, operator and APN
 * settings, the region DNS name, the SeltedorConnect flag and factory reset. Readings go through
 * GetPropertyValue using the names of the [CacheInclude] properties. RenewCache refreshes link
 * data and APN data with one GetAll call each, then calls the presence, operator and bit-result
 * getters with cached set to false. Commands format the pin code into the message text and report
 * success when the reply is not marked failed. ComponentInfo is a separate ComInfoComponent built
 * from the same send helper and cache settings.
 */
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.G3.Components;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G3;

public class ComBoard : ComponentBase, IComBoard, IComponentReady, ISmartComponent
{
    private const string ComBoardDataMessage = "RealTimeData.GetWirelessLinkStatus()";
    private const string ExtendedStatusMessage = "CurrentStatus.GetExtendedStatus()";
    private const string FactoryResetMessage = "CommunicationBoardCommands.SetFactorySettingsAll(pincode:{0})";
    private const string ApnMessage = "SystemSettings.GetComBoardAPNName()";
    private const string GsmOperatorNameMessage = "CommunicationBoardCommands.GetGSMOperatorName()";
    private const string SensorDataMessage = "RealTimeData.GetComboardSensorData()";
    private const string GetComBoardBitResultMessage = "CommunicationBoardCommands.GetComboardBitResult()";
    

    /// <summary>
    /// Keys looked up in the replies. Board presence is read from the gpsNavigationStatus entry of
    /// the extended status reply.
    /// </summary>
    private const string ConnectionStatusValue = "connectionstatus";
    private const string ComBoardBitResultValue = "bitresult";
    private const string SignalQualityValue = "signalquality";
    private const string ComBoardMountedValue = "gpsNavigationStatus";
    private const string GsmOperatorNameValue = "name";
    private const string ApnNameValue = "APN";
    private const string UserNameValue = "userName";
    private const string PasswordValue = "password";

    private readonly Func<Task<MowerState>> _mowerStateFunc;

    public ComBoard(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper,
        bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper, cacheEnabled, expiresAfter)
    {
        ComponentInfo = new ComInfoComponent(sendHelper, cacheEnabled, expiresAfter);
        _mowerStateFunc = mowerStateFunc;
    }

    public IComponentInfo ComponentInfo { get; }


    #region Cached Properties

    [CacheInclude] protected byte? SignalQuality { get; set; }
    [CacheInclude] protected byte? ConnectionStatus { get; set; }
    [CacheInclude] protected byte? Exists { get; set; }

    [CacheInclude] protected string GsmOperatorName { get; set; }
    [CacheInclude] protected string ApnName { get; set; }
    [CacheInclude] protected string UserName { get; set; }
    [CacheInclude] protected string Password { get; set; }
    [CacheInclude] protected byte? BitResult { get; set; }

    #endregion
    
    /// <summary>
    /// Always includes Available and adds Locked when the mower state reports locked.
    /// </summary>
    public async Task<ReadyState> GetReadyState()
    {
        var mowerState = await _mowerStateFunc();
        var readyState = ReadyState.Available;
        if (mowerState.Locked) readyState |= ReadyState.Locked;

        return readyState;
    }

    /// <summary>
    /// The pin code is formatted in decimal into the command. Success only means the reply was not
    /// marked failed.
    /// </summary>
    public async Task<bool> FactoryReset(ushort pinCode)
    {
        var response = await SendHelper.ExecFunction(string.Format(FactoryResetMessage, pinCode), null, 20000)
            .ConfigureAwait(false);
        return !response.Failed;
    }

    public async Task<byte?> GetSignalQuality(bool cached = true)
    {
        return (byte?)await GetPropertyValue(nameof(SignalQuality), ComBoardDataMessage, SignalQualityValue, null, cached).ConfigureAwait(false);
    }

    public async Task<byte?> GetComBoardBitResult(bool cached = true)
    {
        return (byte?)await GetPropertyValue(nameof(BitResult), GetComBoardBitResultMessage, ComBoardBitResultValue, null, cached).ConfigureAwait(false);
    }

    /// <summary>
    /// Maps the raw byte into bands: 0 gives NoSignal, 1 to 9 Bad, 10 to 14 Ok, 15 to 19 Good and
    /// 20 to 98 High. For example, 12 gives Ok. A null reading fails every lifted comparison, so it
    /// falls through to Unknown, as do 99 and above.
    /// </summary>
    public async Task<ComBoardRelativeSignalQuality> GetRelativeSignalQuality(bool cached = true)
    {
        var signalQuality = await GetSignalQuality(cached);
        if (signalQuality <= 0)
            return ComBoardRelativeSignalQuality.NoSignal;
        if (signalQuality >= 1 && signalQuality <= 9)
            return ComBoardRelativeSignalQuality.Bad;
        if (signalQuality >= 10 && signalQuality <= 14)
            return ComBoardRelativeSignalQuality.Ok;
        if (signalQuality >= 15 && signalQuality <= 19)
            return ComBoardRelativeSignalQuality.Good;
        if (signalQuality >= 20 && signalQuality <= 98)
            return ComBoardRelativeSignalQuality.High;
        return ComBoardRelativeSignalQuality.Unknown;
    }

    /// <summary>
    /// Several codes share a result: 2 and 3 give NotConnected, 20 and 21 give NotPaired, and 22
    /// and 23 give Paired. A null reading or any unlisted code, such as 13, gives Unknown.
    /// </summary>
    public async Task<ComBoardStatus> GetConnectionStatus(bool cached = true)
    {
        var connectionStatus = (byte?)await GetPropertyValue(nameof(ConnectionStatus), ComBoardDataMessage, ConnectionStatusValue, null, cached).ConfigureAwait(false);
        if (connectionStatus != null)
        {
            switch (connectionStatus)
            {
                case 1:
                    return ComBoardStatus.Connected;
                case 2:
                case 3:
                    return ComBoardStatus.NotConnected;
                case 4:
                    return ComBoardStatus.Blocked;
                case 5:
                    return ComBoardStatus.NoDataSent;
                case 6:
                    return ComBoardStatus.AirplaneMode;
                case 7:
                    return ComBoardStatus.SimPinRequired;
                case 8:
                    return ComBoardStatus.SimPin2Required;
                case 9:
                    return ComBoardStatus.SimPukRequired;
                case 10:
                    return ComBoardStatus.SimPuk2Required;
                case 11:
                    return ComBoardStatus.SimCardLocked;
                case 12:
                    return ComBoardStatus.NoSimCard;
                case 20:
                case 21:
                    return ComBoardStatus.NotPaired;
                case 22:
                case 23:
                    return ComBoardStatus.Paired;
            }
        }

        return ComBoardStatus.Unknown;
    }

    /// <summary>
    /// Ignores cardType and reports success without sending anything.
    /// </summary>
    public Task<bool> SetSimCardType(SimCardType cardType)
    {
        // Not available on G3
        return Task.FromResult(true);
    }

    public Task<SimCardType> GetSimCardType(bool cached = true)
    {
        // Not available on G3
        return Task.FromResult(SimCardType.Undefined);
    }

    /// <summary>
    /// Operator name, APN, user name and password are strings, so these getters return null rather
    /// than a default when the value is absent.
    /// </summary>
    public async Task<string> GetGsmOperatorName(bool cached = true)
    {
        return (string)await GetPropertyValue(nameof(GsmOperatorName), GsmOperatorNameMessage, GsmOperatorNameValue, null, cached).ConfigureAwait(false);
    }

    public async Task<string> GetApnName(bool cached = true)
    {
        return (string)await GetPropertyValue(nameof(ApnName), ApnMessage, ApnNameValue, null, cached).ConfigureAwait(false);
    }

    public async Task<string> GetUserName(bool cached = true)
    {
        return (string)await GetPropertyValue(nameof(UserName), ApnMessage, UserNameValue, null, cached).ConfigureAwait(false);
    }

    /// <summary>
    /// The cached argument is not passed on, so CheckExists runs with its default of true.
    /// </summary>
    public async Task<bool> GetComBoardReady(bool cached = true)
    {
        return await CheckExists().ConfigureAwait(false);
    }

    public async Task<string> GetPassword(bool cached = true)
    {
        return (string)await GetPropertyValue(nameof(Password), ApnMessage, PasswordValue, null, cached).ConfigureAwait(false);
    }

    private const string GetAmcRegionMessage = "SystemSettings.GetComBoardDnsName()";
    private const string SetAmcRegionMessage =
        "SystemSettings.SetComBoardDnsName(currentPIN1:{0}, port:{1}, dnsName:{2})";

    private const string AmcRegionDnsNameValue = "dnsName";

    private const string AmcRegionChinaDns = "amc-device.digital-cn.example";
    private const string AmcRegionInternationalDns = "amc-device.dss.example";

    /// <summary>
    /// Reads dnsName from the reply and matches it by prefix, ignoring case. A null reply, a blank
    /// name or a name matching neither prefix gives Unknown.
    /// </summary>
    public async Task<AmcRegion> GetAmcRegion()
    {
        var response = await SendHelper.GetAll(GetAmcRegionMessage).ConfigureAwait(false);
        if (response == null)
            return AmcRegion.Unknown;

        var dnsName = response.TryGetValue(AmcRegionDnsNameValue, out var value) ? value.Value : null;
        if (string.IsNullOrWhiteSpace(dnsName)) return AmcRegion.Unknown;
        if (dnsName.StartsWith(AmcRegionChinaDns, StringComparison.InvariantCultureIgnoreCase))
            return AmcRegion.China;
        if (dnsName.StartsWith(AmcRegionInternationalDns, StringComparison.InvariantCultureIgnoreCase))
            return AmcRegion.International;
        return AmcRegion.Unknown;
    }

    /// <summary>
    /// Unknown is rejected before anything is sent. Any other region except China writes the
    /// international name, with a fixed port argument.
    /// </summary>
    public async Task<bool> SetAmcRegion(ushort pinCode, AmcRegion region)
    {
        if (region == AmcRegion.Unknown) return false;
        
        var response = await SendHelper.ExecFunction(string.Format(SetAmcRegionMessage, pinCode, 55123,
                region == AmcRegion.China ? AmcRegionChinaDns : AmcRegionInternationalDns))
            .ConfigureAwait(false);
        return !response.Failed;
    }

    /// <summary>
    /// The four values are inserted into the command text exactly as given.
    /// </summary>
    public async Task<bool> SetApnName(ushort pinCode, string apn, string userName, string password)
    {
        var response = await SendHelper
            .ExecFunction($"SystemSettings.SetComBoardAPNName(currentPIN1:{pinCode}, APN:{apn}, userName:{userName}, password:{password})").ConfigureAwait(false);
        return !response.Failed;
    }

    /// <summary>
    /// Not cached: every call reads the "upsidedown" entry of the sensor data afresh.
    /// </summary>
    public async Task<bool?> CheckUpsideDown()
    {
        return await SendHelper.GetNullableBoolean(SensorDataMessage, "upsidedown").ConfigureAwait(false);
    }

    /// <summary>
    /// The lifted comparison makes a null reading false, as well as 0. Any positive value is true.
    /// </summary>
    public async Task<bool> CheckExists(bool cached = true)
    {
        var exists = (byte?)await GetPropertyValue(nameof(Exists), ExtendedStatusMessage, ComBoardMountedValue, null, cached).ConfigureAwait(false);
        return exists > 0;
    }

    private const string GetSeltedorConnectEnabledMessage = "SeltedorConnect.GetEnabled()";
    private const string SeltedorConnectAvailableValue = "enabled";

    /// <summary>
    /// Uncached: each call sends the query again.
    /// </summary>
    public async Task<bool?> GetSeltedorConnectEnabled()
    {
        return await SendHelper.Get<bool?>(GetSeltedorConnectEnabledMessage, SeltedorConnectAvailableValue).ConfigureAwait(false);
    }

    private const string SetSeltedorConnectEnabledMessage = "SeltedorConnect.SetEnabled(enabled:{0}, pin:{1})";

    /// <summary>
    /// The enabled flag is sent as 1 or 0, followed by the pin code.
    /// </summary>
    public async Task<bool> SetSeltedorConnectEnabled(bool enabled, ushort pinCode)
    {
        var response = await SendHelper.ExecFunction(string.Format(SetSeltedorConnectEnabledMessage, enabled ? 1 : 0, pinCode))
            .ConfigureAwait(false);
        return !response.Failed;
    }


    /// <summary>
    /// Link and APN data come first because they need one GetAll each. The three getters then fetch
    /// uncached, and their return values are discarded here.
    /// </summary>
    public override async Task RenewCache()
    {
        await RenewComBoardCache().ConfigureAwait(false);
        await RenewApnCache().ConfigureAwait(false);
        await CheckExists(false).ConfigureAwait(false);
        await GetGsmOperatorName(false).ConfigureAwait(false);
        await GetComBoardBitResult(false).ConfigureAwait(false);
    }

    /// <summary>
    /// One APN reply fills the name, user name and password. Any missing key sets its property to
    /// null.
    /// </summary>
    private async Task RenewApnCache()
    {
        var apnData = await SendHelper.GetAll(ApnMessage).ConfigureAwait(false);

        ApnName = apnData.TryGetValue(ApnNameValue, out var apnName) ? apnName.Value : null;
        UserName = apnData.TryGetValue(UserNameValue, out var userName) ? userName.Value : null;
        Password = apnData.TryGetValue(PasswordValue, out var password) ? password.Value : null;
    }

    /// <summary>
    /// One link status reply fills both bytes. A missing key sets the property to null, and
    /// Convert.ToByte throws on text that is not a number from 0 to 255.
    /// </summary>
    private async Task RenewComBoardCache()
    {
        var comBoardData = await SendHelper.GetAll(ComBoardDataMessage).ConfigureAwait(false);

        if (comBoardData.TryGetValue(ConnectionStatusValue, out var connectionStatus))
        {
            ConnectionStatus = Convert.ToByte(connectionStatus.Value);
        }
        else
        {
            ConnectionStatus = null;
        }
        

        if (comBoardData.TryGetValue(SignalQualityValue, out var signalQuality))
        {
            SignalQuality = Convert.ToByte(signalQuality.Value);
        }
        else
        {
            SignalQuality = null;
        }
    }
}
