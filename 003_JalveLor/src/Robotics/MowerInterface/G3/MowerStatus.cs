/*
 * Reads and commands the status side of a G3 mower through a SendHelper. Most state getters pass a
 * command string, a response key and the name of a CacheInclude property to the base
 * GetPropertyValue, then compare the number they get with a fixed code. Several getters share the
 * MainState and HostMessage properties but ask for them through different commands. RenewCache
 * refills Mode, MainState, HostMessage and BatteryPercent from one extended-status response, then
 * re-reads the blocked and charging-station values with caching off. Message slots are read one
 * index at a time, and commands such as ConfirmFault report success as the absence of a Failed
 * result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Extensions;

namespace JalveLor.Robotics.MowerInterface.G3;

public class MowerStatus : ComponentBase,
                           IMowerStatus,
                           IErrorMessageHandler
{
    /// <summary>
    /// Upper bound on the slots GetMessages reads; slots are numbered from 1, so index 50 is the
    /// last one tried.
    /// </summary>
    private const int                MaxMessageCount              = 50;
    private       string             StatusMessage                => "CurrentStatus.GetStatus()";
    private       string             ExtendedStatusMessage        => "CurrentStatus.GetExtendedStatusKeepAlive()";
    private       string             IsInChargingStationMessage   => "RealTimeData.GetFrontCenterLoopSensorData()";
    private       string             ConfirmFaultMessage          => "MowerCommands.ConfirmFault()";
    private       string             KeepAliveMessage             => "CurrentStatus.GetStatusKeepAlive()";
    private       string             RestartMowerMessage          => "MowerCommands.FactoryResetAppConstants()";
    /// <summary>
    /// The {0} placeholder is filled by GetMessage with the slot index, e.g. index 3 gives
    /// OperatingData.GetOnePostMowerPublic(index: 3).
    /// </summary>
    private       string             PublicMessageMessage         => "OperatingData.GetOnePostMowerPublic(index: {0})";
    private       string             ClearMessagesMessage         => "OperatingData.ResetGetOnePostMowerPublic(index:0)";
    private       string             ConfirmWarningMessage        => "MowerCommands.ConfirmWarning()";
    private       string             MowerBlockedTimeMessage      => "Authentication.GetBlockedTime()";
    /// <summary>
    /// Keys looked up in the response dictionaries; they are matched literally, so their spelling
    /// is what each lookup depends on.
    /// </summary>
    private const string             IsInChargingStationValue     = "incharginstation";
    private const string             MainStateValue               = "mainState";
    private const string             ModeValue                    = "mode";
    private const string             HostMessageValue             = "hostMessage";
    private const string             BatteryPercentValue          = "batteryPercent";
    private const string             MessageTimeStampValue        = "datetimeevent";
    private const string             MessageCodeValue             = "messagecode";
    private const string             MessageSeverityValue         = "severity";
    private const string             MowerBlockedTimeValue        = "blockedTime";
    /// <summary>
    /// Codes compared against the cached values; BootState is used both for the Mode test in
    /// GetIsInBootMode and for the MainState test in GetIsCharging.
    /// </summary>
    private const byte               BootState                    = 4;
    private const int                FatalErrorMainState          = 7;
    private const byte               MessageListHasWarningState   = 50;
    private const int                MowerTemporaryBlockedHostMessage = 42;
    private const int                FatalErrorDuringPowerUpHostMessage =
        43;

    private const byte FatalErrorDuringPowerUpState = 43;

    /// <summary>
    /// Creates the OperatingStatistics component with the same SendHelper, cache flag and expiry,
    /// so both components send through one helper with one cache policy.
    /// </summary>
    public MowerStatus(SendHelper sendHelper,
                       bool       cacheEnabled,
                       TimeSpan   expiresAfter) : base(sendHelper,
                                                       cacheEnabled,
                                                       expiresAfter) =>
                                                  OperatingStatistics = new OperatingStatistics(sendHelper,
                                                                                                    cacheEnabled,
                                                                                                    expiresAfter);

    public IOperatingStatistics OperatingStatistics { get; }

    /// <summary>
    /// RenewStatusCache sets MainState, HostMessage, Mode and BatteryPercent, storing null for any
    /// key missing from the response; IsInChargingStation is not set there.
    /// </summary>
    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected byte? MainState { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected ushort? HostMessage { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected byte? Mode { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected byte? BatteryPercent { get; set; }

    [JalveLor.Robotics.MowerInterface.Cache.CacheInclude]
    protected bool? IsInChargingStation { get; set; }

    /// <summary>
    /// Reads slots 1 to 50 in order and stops at the first slot whose code is 0, treating it as the
    /// end of the list. For example, with three stored messages it makes four requests and returns
    /// three. A cancellation request ends the loop quietly and returns what was read so far instead
    /// of throwing.
    /// </summary>
    public async Task<IEnumerable<MowerMessage>> GetMessages(CancellationToken cancellationToken)
    {
        var messages = new List<MowerMessage>();

        for (uint index = 1;
             index <= MaxMessageCount;
             index++)
        {
            if (cancellationToken.IsCancellationRequested) break;

            var message = await this.GetMessage(index);
            // Slots after the first empty one are never read, even if they hold data.
            if (message.Code == 0) break;

            messages.Add(message);
        }

        return messages;
    }

    /// <summary>
    /// Fetches one slot and fills a MowerMessage from whichever keys are present. Without a
    /// timestamp key it keeps 1970-01-01, without a severity key it keeps MessageSeverity.Unknown,
    /// and without a code key Code keeps its initial value.
    /// </summary>
    public async Task<MowerMessage> GetMessage(uint index)
    {
        var response = await this.SendHelper.GetAll(string.Format(this.PublicMessageMessage, index));

        var message = new MowerMessage
                      {
                          TimeStamp = new(1970,
                                          1,
                                          1),
                          Severity = MessageSeverity.Unknown
                      };

        if (response.TryGetValue(MessageTimeStampValue, out ResponseValue timeValue))
        {
            // The raw value is parsed as a uint and turned into a DateTime by the ToDateTime
            // extension; a non-numeric value makes Convert throw.
            var time = Convert.ToUInt32(timeValue.Value).ToDateTime();
            message.TimeStamp = time;
        }

        if (response.TryGetValue(MessageCodeValue, out ResponseValue codeValue)) message.Code = Convert.ToUInt32(codeValue.Value);

        if (response.TryGetValue(MessageSeverityValue, out ResponseValue severityValue))
        {
            var severityValueCasted = Convert.ToUInt16(severityValue.Value);
            // The cast accepts any ushort, so a severity number with no matching MessageSeverity
            // member passes through as an unnamed enum value.
            message.Severity = (MessageSeverity)severityValueCasted;
        }

        return message;
    }

    /// <summary>
    /// Reads the first message slot; a zero code means the list is empty.
    /// </summary>
    public async Task<bool> HasMessages() => (await this.GetMessage(1)).Code != 0;

    /// <summary>
    /// Sends the reset for slot index 0 and returns false only when the result is flagged Failed.
    /// </summary>
    public async Task<bool> ClearMessages()
    {
        var result = await this.SendHelper.ExecFunction(this.ClearMessagesMessage);
        return !result.Failed;
    }

    public async Task<bool> ConfirmWarnings()
    {
        var result = await this.SendHelper.ExecFunction(this.ConfirmWarningMessage);
        return !result.Failed;
    }

    /// <summary>
    /// Reads MainState through the extended-status command and compares it with BootState. The
    /// lifted == on a null byte? gives false, so this returns false rather than null when the state
    /// is unknown.
    /// </summary>
    public async Task<bool?> GetIsCharging(bool cached = true)
    {
        var mainState = (byte?) await this.GetPropertyValue(nameof(this.MainState),
                                                            this.ExtendedStatusMessage,
                                                            MainStateValue,
                                                            cached: cached);

        return mainState == BootState;
    }

    /// <summary>
    /// Unlike GetIsCharging, these use ?.Equals, so an unknown MainState yields null. Known states
    /// give true only for 0 here, 7 in GetIsInFatalErrorState and 8 in GetIsInErrorState. They read
    /// through the plain status command while sharing the MainState cache name.
    /// </summary>
    public async Task<bool?> GetIsInPowerUpState(bool cached = true)
    {
        var mainState = (byte?) await this.GetPropertyValue(nameof(this.MainState),
                                                            this.StatusMessage,
                                                            MainStateValue,
                                                            cached: cached);

        return mainState?.Equals(0);
    }

    public async Task<bool?> GetIsInFatalErrorState(bool cached = true)
    {
        var mainState = (byte?) await this.GetPropertyValue(nameof(this.MainState),
                                                            this.StatusMessage,
                                                            MainStateValue,
                                                            cached: cached);

        return mainState?.Equals(7);
    }

    public async Task<bool?> GetIsInErrorState(bool cached = true)
    {
        var mainState = (byte?) await this.GetPropertyValue(nameof(this.MainState),
                                                            this.StatusMessage,
                                                            MainStateValue,
                                                            cached: cached);

        return mainState?.Equals(8);
    }

    /// <summary>
    /// The host-message getters read HostMessage through the status command and test one code each:
    /// 39 here, then FatalErrorDuringPowerUpHostMessage and MessageListHasWarningState below. Each
    /// returns null when the code is unknown.
    /// </summary>
    public async Task<bool?> GetIsEnterPinCodeRequired(bool cached = true)
    {
        var hostMessage = (ushort?) await this.GetPropertyValue(nameof(this.HostMessage),
                                                                this.StatusMessage,
                                                                HostMessageValue,
                                                                cached: cached);

        return hostMessage?.Equals(39);
    }

    public async Task<bool?> GetFatalErrorDuringPowerUp(bool cached = true)
    {
        var hostMessage = (ushort?) await this.GetPropertyValue(nameof(this.HostMessage),
                                                                this.StatusMessage,
                                                                HostMessageValue,
                                                                cached: cached);

        return hostMessage?.Equals(FatalErrorDuringPowerUpHostMessage);
    }

    public async Task<bool?> MessageListHasWarning(bool cached = true)
    {
        var hostMessage = (ushort?) await this.GetPropertyValue(nameof(this.HostMessage),
                                                                this.StatusMessage,
                                                                HostMessageValue,
                                                                cached: cached);

        return hostMessage?.Equals(MessageListHasWarningState);
    }

    /// <summary>
    /// Tests Mode, not MainState, against BootState.
    /// </summary>
    public async Task<bool?> GetIsInBootMode(bool cached = true)
    {
        var mode = (byte?) await this.GetPropertyValue(nameof(this.Mode),
                                                       this.StatusMessage,
                                                       ModeValue,
                                                       cached: cached);

        return mode?.Equals(BootState);
    }

    /// <summary>
    /// Reads the charging-station flag from its own sensor command rather than from either status
    /// command, so RenewStatusCache does not refresh it.
    /// </summary>
    public async Task<bool?> GetIsInChargingStation(bool cached = true) =>
        (bool?) await this.GetPropertyValue(nameof(this.IsInChargingStation),
                                            this.IsInChargingStationMessage,
                                            IsInChargingStationValue,
                                            cached: cached);

    public async Task<byte?> GetBatteryPercent(bool cached = true) =>
        (byte?) await this.GetPropertyValue(nameof(this.BatteryPercent),
                                            this.ExtendedStatusMessage,
                                            BatteryPercentValue,
                                            cached: cached);

    /// <summary>
    /// Null when no host message is known; otherwise true only for
    /// MowerTemporaryBlockedHostMessage.
    /// </summary>
    public async Task<bool?> GetIsBlocked(bool cached = true)
    {
        var hostMessage = (ushort?) await this.GetPropertyValue(nameof(this.HostMessage),
                                                                this.StatusMessage,
                                                                HostMessageValue,
                                                                cached: cached);

        if (!hostMessage.HasValue) return null;

        return hostMessage.Value == MowerTemporaryBlockedHostMessage;
    }

    /// <summary>
    /// Reads the blocked time as a count of seconds without the cache properties and wraps it in a
    /// TimeSpan, e.g. 150 becomes 2 minutes 30 seconds. Returns null when GetNullableUInt32 yields
    /// no value.
    /// </summary>
    public async Task<TimeSpan?> GetBlockedTime()
    {
        var seconds = await this.SendHelper.GetNullableUInt32(this.MowerBlockedTimeMessage,
                                                              MowerBlockedTimeValue);

        if (!seconds.HasValue) return null;

        return new TimeSpan(0,
                            0,
                            (int)seconds.Value);
    }

    /// <summary>
    /// Always reports true without contacting the mower.
    /// </summary>
    public Task<bool?> GetIsErrorConfirmable() => Task.FromResult((bool?) true);

    /// <summary>
    /// Sends the status command directly instead of going through GetPropertyValue. A missing key
    /// counts as 0, so with neither key present the result is false. The result is true when the
    /// main state equals FatalErrorMainState or the host message equals
    /// FatalErrorDuringPowerUpHostMessage, e.g. main state 2 with host message 43 gives true.
    /// </summary>
    public async Task<bool> GetIsInFatalError()
    {
        var mainState   = 0;
        var hostMessage = 0;

        var response = await this.SendHelper.ExecFunction(this.StatusMessage);

        if (response.TryGetValue(MainStateValue, out ResponseValue mainStateValueResult)) mainState = Convert.ToInt32(mainStateValueResult.Value);
        if (response.TryGetValue(HostMessageValue, out ResponseValue hostMessageValueResult)) hostMessage = Convert.ToInt32(hostMessageValueResult.Value);

        var mainStateValue = mainState == FatalErrorMainState;
        var hostMessageValue = hostMessage == FatalErrorDuringPowerUpHostMessage;

        return mainStateValue || hostMessageValue;
    }

    /// <summary>
    /// Confirm, restart and keep-alive each send one fixed command and return true unless the
    /// result is flagged Failed.
    /// </summary>
    public async Task<bool> ConfirmFault()
    {
        var result = await this.SendHelper.ExecFunction(this.ConfirmFaultMessage);
        return !result.Failed;
    }

    public async Task<bool> RestartMower()
    {
        var result = await this.SendHelper.ExecFunction(this.RestartMowerMessage);
        return !result.Failed;
    }

    public async Task<bool> KeepAlive()
    {
        var result = await this.SendHelper.ExecFunction(this.KeepAliveMessage);
        return !result.Failed;
    }

    /// <summary>
    /// Asks the SendHelper whether the keep-alive command can run and wraps the answer in an
    /// already completed task.
    /// </summary>
    public Task<bool> KeepAliveAvailable() =>
        Task.FromResult(this.SendHelper.CanExecuteCommand(this.KeepAliveMessage,
                                                          null,
                                                          null));

    /// <summary>
    /// Queries the operator login flag directly, bypassing the cache properties.
    /// </summary>
    public async Task<bool?> CheckOperatorLoggedIn()
    {
        return await this.SendHelper.GetNullableBoolean(@"Authentication.IsOperatorLoggedIn()",
                                                        @"operatorLoggedIn");
    }

    /// <summary>
    /// RenewStatusCache fills four properties from one extended-status response. The blocked check
    /// then re-reads the host message through the plain status command, and the charging-station
    /// flag is read through its sensor command, both with cached false.
    /// </summary>
    public override async Task RenewCache()
    {
        await this.RenewStatusCache();
        await this.GetIsBlocked(false);
        await this.GetIsInChargingStation(false);
    }

    /// <summary>
    /// Reads the extended status once and assigns every field; a missing key stores null, so an old
    /// value does not outlive a response that lacks it.
    /// </summary>
    private async Task RenewStatusCache()
    {
        var response = await this.SendHelper.GetAll(this.ExtendedStatusMessage);

        if (response.TryGetValue(ModeValue, out ResponseValue modeResult)) this.Mode = Convert.ToByte(modeResult.Value);
        else this.Mode                                                                     = null;

        if (response.TryGetValue(MainStateValue, out ResponseValue mainStateResult)) this.MainState = Convert.ToByte(mainStateResult.Value);
        else this.MainState                                                                = null;

        if (response.TryGetValue(HostMessageValue, out ResponseValue hostMessageResult)) this.HostMessage = Convert.ToUInt16(hostMessageResult.Value);
        else this.HostMessage                                                                  = null;

        // Battery uses byte.TryParse, so a non-numeric value or one outside 0–255 stores null,
        // whereas Convert.ToByte and Convert.ToUInt16 above throw on such input.
        if (response.TryGetValue(BatteryPercentValue, out var result) && byte.TryParse(result.Value, out var parsed)) this.BatteryPercent = parsed;
        else this.BatteryPercent                                                                                              = null;
    }
}
