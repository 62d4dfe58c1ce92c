using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4;

/// <summary>
/// Communication board access. Every call is sent live through SendHelper; the cached flags on
/// these methods are accepted but never passed on.
/// </summary>
public class ComBoard : NoCacheComponentBase, IComBoard, IComponentReady, ISmartComponent
{
    private const string SetSimMessage = "Modem.SetSIM(simType: {0})";
    private const string StoreSettingsMessage = "Settings.StoreSettings()";
    private const string FactoryResetMessage = "Settings.EraseAll()";

    private const string GetConnectionStatusMessage = "Modem.GetConnectionStatus()";
    private const string GetSimMessage = "Modem.GetSIM()";
    private const string GetPdpProfileMessage = "Modem.GetPDPProfile()";
    private const string GetOperatorInfoMessage = "Modem.GetOperatorInfo()";
    private const string GetModemAvailableMessage = "Modem.GetAvailable()";

    private const string GetSeltedorConnectEnabledMessage = "SeltedorConnect.GetEnabled()";
    private const string SetSeltedorConnectEnabledMessage = "SeltedorConnect.SetEnabled(enabled:{0}, pin:{1})";

    // no parameters and return data
    private const string GetBoardTypeMessage = "HwInfo.GetBoardType()";

    private const string GetAmcRegionMessage = "Backend.GetHost(backend:IBACKEND_AMC)";
    private const string SetAmcRegionMessage = "Backend.SetHost(backend:IBACKEND_AMC, hostName:{0}, port:{1})";

    private const string GetAirplaneModeMessage = "Modem.GetAirplaneMode()";

    private const string AirplaneModeValue = "enable";
    private const string SeltedorConnectValue = "enabled";
    private const string RssiValue = "rssi";
    private const string ConnectionStatusValue = "state";
    private const string SimTypeValue = "simType";
    private const string ApNameValue = "apName";
    private const string UserNameValue = "userName";
    private const string PasswordValue = "password";
    private const string UseLoginValue = "useLogin";
    private const string OperatorNameValue = "name";
    private const string ModemAvailableValue = "available";
    private const string AmcRegionHostNameValue = "hostName";

    private const string AmcRegionChinaDns = "amc-device-v2.cn.backend.example";
    private const string AmcRegionInternationalDns = "amc-device-v2.global.backend.example";

    private readonly MowerNode _comBoardNode;

    public ComBoard(MowerNode comBoardNode, 
        SendHelper sendHelper,
        bool cacheEnabled,
        TimeSpan expiresAfter)
        : base(sendHelper)
    {
        _comBoardNode = comBoardNode;
        ComponentInfo = new Components.ComInfoComponent(comBoardNode, sendHelper, cacheEnabled, expiresAfter);
    }

    public IComponentInfo ComponentInfo { get; }

    /// <summary>
    /// Sets the SIM card type in use.
    /// <remarks>
    /// This command is only enabled in the <see cref="JalveLor.Robotics.MowerInterface.Enumerations.StatusCodes.StatusCodeOperational.MotionState.Standstill"/> state for security reasons.
    /// </remarks>
    /// </summary>
    /// <param name="cardType">The sim card type to use.</param>
    /// <returns></returns>
    public async Task<bool> SetSimCardType(SimCardType cardType)
    {
        // The card type is sent as its enum number, so the SimCardType values must match the
        // numbers the board expects.
        var result = await SendHelper.ExecFunction(string.Format(SetSimMessage, (int)cardType),
            _comBoardNode);

        // Store the settings so the new SIM type persists. Its result is ignored: the return value
        // reflects only the SetSIM call, so a failed store still reports success.
        await SendHelper.ExecFunction(StoreSettingsMessage,
            _comBoardNode);

        return !result.Failed;
    }

    /// <summary>
    /// Gets the current SIM card type.
    /// </summary>
    /// <param name="cached"></param>
    /// <returns>
    /// <para><see cref="SimCardType.Undefined"/> - The SIM card type is not defined.</para>
    /// <para><see cref="SimCardType.Plastic"/> - Plastic SIM card is in use.</para>
    /// <para><see cref="SimCardType.ESim"/> - Embedded SIM is in use.</para>
    /// </returns>
    public async Task<SimCardType> GetSimCardType(bool cached = true)
    {
        var simType = await SendHelper.Get<byte?>(GetSimMessage,
            SimTypeValue,
            _comBoardNode).ConfigureAwait(false);

        // A missing value (null) is treated like 0 and read as Undefined. Any value other than 0,
        // 1 or 2 throws instead of being mapped.
        return simType switch
        {
            0 or null => SimCardType.Undefined,
            1 => SimCardType.Plastic,
            2 => SimCardType.ESim,
            _ => throw new ArgumentOutOfRangeException(nameof(SimCardType), simType, null)
        };
    }

    /// <summary>
    /// Gets the APN name set in the com-board.
    /// </summary>
    /// <param name="cached"></param>
    /// <returns></returns>
    public async Task<string> GetApnName(bool cached = true)
    {
        return await SendHelper.Get<string>(GetPdpProfileMessage,
            ApNameValue,
            _comBoardNode).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the AMC region set in the com-board.
    /// </summary>
    /// <returns>Returns the AMC region.</returns>
    public async Task<AmcRegion> GetAmcRegion()
    {
        // there is no way of getting the region in the current com-board/amc version
        // so I get the region from the AMC host name instead
        var hostNameResponse = await SendHelper.GetAll(GetAmcRegionMessage);
        // A null response means nothing could be read, so the region is reported as Unknown rather
        // than as an error.
        if (hostNameResponse == null)
        {
            return AmcRegion.Unknown;
        }

        var hostName = hostNameResponse.TryGetValue(AmcRegionHostNameValue, out var hostNameValue) ? hostNameValue.Value : null;
        if (string.IsNullOrWhiteSpace(hostName))
        {
            return AmcRegion.Unknown;
        }
        // The region is inferred from the host name prefix, because no region value is read. A
        // host matching neither prefix gives Unknown.
        if (hostName.StartsWith(AmcRegionChinaDns, StringComparison.InvariantCultureIgnoreCase))
        {
            return AmcRegion.China;
        }
        if (hostName.StartsWith(AmcRegionInternationalDns, StringComparison.InvariantCultureIgnoreCase))
        {
            return AmcRegion.International;
        }

        return AmcRegion.Unknown;
    }

    /// <summary>
    /// Sets the AMC region to use.
    /// </summary>
    /// <param name="region">The region to set. The region can either: <see cref="AmcRegion.China"/>, <see cref="AmcRegion.International"/>.</param>
    /// <returns></returns>
    public async Task<bool> SetAmcRegion(AmcRegion region)
    {
        // Unknown is rejected here because the ternary below would otherwise send the
        // international host for it.
        if (region == AmcRegion.Unknown)
        {
            return false; // "unknown" is not a valid region to set
        }

        // Every region other than China gets the international host, all on port 55123. Unlike
        // most calls here, no node is passed.
        var result = await SendHelper.ExecFunction(string.Format(SetAmcRegionMessage, region == AmcRegion.China ? AmcRegionChinaDns : AmcRegionInternationalDns, 55123));
        return !result.Failed;
    }

    /// <summary>
    /// Sets the APN settings.
    /// </summary>
    /// <param name="pinCode">The PIN code.</param>
    /// <param name="apn">The APN name.</param>
    /// <param name="userName">User name</param>
    /// <param name="password">Password</param>
    /// <returns></returns>
    public async Task<bool> SetApnName(ushort pinCode, string apn, string userName, string password)
    {
        // useLogin is read back and sent unchanged, because SetPDPProfile needs all four fields.
        // If it can't be read, nothing is sent.
        bool? useLogin = await GetUseLogin();
        if (useLogin == null)
        {
            return false;
        }
        
        // Values are inserted as they are, with no quoting or escaping. The pin code parameter is
        // never sent.
        string functionMessage = $"Modem.SetPDPProfile(apName:{apn}, userName:{userName}, password:{password}, useLogin:{(useLogin.Value ? 1 : 0)})";
        var response = await SendHelper.ExecFunction(functionMessage, _comBoardNode).ConfigureAwait(false);

        return !response.Failed;
    }

    /// <summary>
    /// Gets the name of the currently connected GSM operator
    /// </summary>
    /// <param name="cached"></param>
    /// <returns></returns>
    public async Task<string> GetGsmOperatorName(bool cached = true)
    {
        return await SendHelper.Get<string>(GetOperatorInfoMessage,
            OperatorNameValue,
            _comBoardNode).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the ComBoard login user name
    /// </summary>
    /// <param name="cached"></param>
    /// <returns></returns>
    public async Task<string> GetUserName(bool cached = true)
    {
        return await SendHelper.Get<string>(GetPdpProfileMessage,
            UserNameValue,
            _comBoardNode).ConfigureAwait(false);
    }

    public async Task<bool> GetComBoardReady(bool cached = true)
    {
        // If modem does not respond, an empty string is returned instead.
        // SWVersion: "\"\""   
        var softwareVersion = await ComponentInfo.GetSoftwareVersion(cached: true) ;
        return !string.IsNullOrEmpty(softwareVersion);
    }

    /// <summary>
    /// Gets the ComBoard login password
    /// </summary>
    /// <param name="cached"></param>
    /// <returns></returns>
    public async Task<string> GetPassword(bool cached = true)
    {
        return await SendHelper.Get<string>(GetPdpProfileMessage,
            PasswordValue,
            _comBoardNode).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns the connection status of the com board.
    /// </summary>
    /// <returns></returns>
    public async Task<ComBoardStatus> GetConnectionStatus(bool cached = true)
    {
        // Status is requested without the com-board node, unlike the airplane-mode query that
        // follows.
        var status = await SendHelper.Get<byte?>(GetConnectionStatusMessage,
            ConnectionStatusValue).ConfigureAwait(false);
        
        var airplaneMode = await SendHelper.Get<bool?>(GetAirplaneModeMessage,
            AirplaneModeValue,
            _comBoardNode).ConfigureAwait(false);

        // Airplane mode overrides whatever connection state was reported.
        if (airplaneMode == true)
        {
            return ComBoardStatus.AirplaneMode;
        }

        // state enum in ComBoardGetConnectionStatus
        return status switch
        {
            0 => ComBoardStatus.Unavailable,
            1 => ComBoardStatus.Connected, 
            2 => ComBoardStatus.NotConnected, 
            3 => ComBoardStatus.SimCardGenericError,
            4 => ComBoardStatus.NoSimCard, 
            _ => ComBoardStatus.Unknown // includes null
        };
    }

    /// <summary>
    /// Gets the signal strength in dB mW. From -100 to -40 dB mW.
    /// G3 had a scale from 0-31 but that is not needed now.
    /// </summary>
    /// <returns></returns>
    public async Task<byte?> GetSignalQuality(bool cached = true)
    {
        return await SendHelper.Get<byte?>(GetConnectionStatusMessage,
            RssiValue,
            _comBoardNode).ConfigureAwait(false); 
    }

    /// <summary>
    /// Checks if the ComBoard is ready (MowerApplication state)
    /// </summary>
    /// <returns></returns>
    public async Task<ReadyState> GetReadyState()
    {
        bool modemAvailable = false;
        // Newer boards register the Available signal on the com-board node. Legacy boards are
        // queried with no node. In both cases a missing value counts as unavailable.
        if (SendHelper.CommandExists(GetModemAvailableMessage, ModemAvailableValue, _comBoardNode))
        {
            modemAvailable = (await SendHelper.GetNullableBoolean(GetModemAvailableMessage, ModemAvailableValue, _comBoardNode)).GetValueOrDefault(); // Signal added 2023-10
        }
        else
        {
            modemAvailable =(await SendHelper.GetNullableBoolean(GetModemAvailableMessage, ModemAvailableValue, null)).GetValueOrDefault(); // To support legacy com-boards
        }
        return modemAvailable ? ReadyState.Available : ReadyState.NotAvailable;
    }

    /// <summary>
    /// Checks if the ComBoard exists.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> CheckExists(bool cached = true)
    {
        // Use a command that only returns board type. The timeout limit is short to minimize waiting in case the 
        // communication board does not exist.
        var response = await SendHelper.ExecFunction(GetBoardTypeMessage, _comBoardNode, timeoutMs:200);
        return !response.Failed;
    }

    /// <summary>
    /// Erases all settings of the com board.
    /// </summary>
    /// <returns></returns>
    public async Task<bool> FactoryReset(ushort pinCode)
    {
        // The pin code is not sent with the erase command.
        var response = await SendHelper.ExecFunction(FactoryResetMessage, _comBoardNode);

        return !response.Failed;
    }

    /// <summary>
    /// Gets the relative signal quality.
    /// </summary>
    /// <returns>The quality relative to the ComBoard.</returns>
    public async Task<ComBoardRelativeSignalQuality> GetRelativeSignalQuality(bool cached = true)
    {
        byte? rssi = await GetSignalQuality(cached);

        // Raw rssi is mapped to bands. For example, 12 gives Ok. A null rssi fails every
        // comparison and falls through to Unknown, as does 99 or above.
        if (rssi <= 0)
        {
            return ComBoardRelativeSignalQuality.NoSignal; // signal below -100 dB mW
        }

        if (rssi is >= 1 and <= 9)
        {
            return ComBoardRelativeSignalQuality.Bad; // -99 to -90 db mW
        }

        if (rssi is >= 10 and <= 14)
        {
            return ComBoardRelativeSignalQuality.Ok; // -89 to -80 db mW
        }

        if (rssi is >= 15 and <= 19)
        {
            return ComBoardRelativeSignalQuality.Good; // -79 to -70 db mW
        }

        if (rssi is >= 20 and <= 98)
        {
            return ComBoardRelativeSignalQuality.High; // -69 to -41 db mW
        }

        return ComBoardRelativeSignalQuality.Unknown; // modem can be off, you can not read signal quality
    }

    /// <summary>
    /// Gets whether seltedor connect is enabled or not.
    /// </summary>
    /// <returns></returns>
    public async Task<bool?> GetSeltedorConnectEnabled()
    {
        return await SendHelper.Get<bool?>(GetSeltedorConnectEnabledMessage, SeltedorConnectValue,
            defaultValue: null).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets whether seltedor connect should be enabled or not.
    /// </summary>
    /// <param name="enabled">Value that determines whether seltedor connect should be enabled or not.</param>
    /// <param name="pinCode">The pin code to set.</param>
    /// <returns></returns>
    public async Task<bool> SetSeltedorConnectEnabled(bool enabled, ushort pinCode)
    {
        // No retries, and no node is passed. The pin goes in as a plain number.
        var getResult = await SendHelper.ExecFunction(
            string.Format(SetSeltedorConnectEnabledMessage, enabled ? 1 : 0, pinCode)).ConfigureAwait(false);
        return !getResult.Failed;
    }

    /// <summary>
    /// The linked com board reports no built-in test result, so the result is unknown (null).
    /// </summary>
    public Task<byte?> GetComBoardBitResult(bool cached = true) => Task.FromResult<byte?>(null);

    /// <summary>
    /// Upside-down detection sits with the main board's tilt sensor on linked mowers, so the com
    /// board gives no answer (null).
    /// </summary>
    public Task<bool?> CheckUpsideDown() => Task.FromResult<bool?>(null);

    private async Task<bool?> GetUseLogin()
    {
        return await SendHelper.Get<bool?>(GetPdpProfileMessage,
            UseLoginValue,
            _comBoardNode).ConfigureAwait(false);
    }
}
