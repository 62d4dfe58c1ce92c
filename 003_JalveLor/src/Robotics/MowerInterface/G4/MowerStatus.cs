/*
 * Reads the mower's status through SendHelper and issues its power and message commands. Each
 * public method sends one text command, or two where the first fails, to the main node, the
 * battery-management node or the installer node, and reads one named parameter from the reply.
 * Readings come back as nullable values so that a missing reply stays distinct from false or zero.
 * Messages are read in one of two ways: a single bulk request that also yields linked error codes,
 * or one request per index up to the reported count. Subclasses for other mower variants override
 * single queries such as the PIN check, the charging-station check or shutdown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.NativeAttributes.Models;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.Robotics.MowerInterface.Models;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Keeps no values between calls, so every query reaches the mower again; the cached flags
    /// taken by the getters are not read in this class.
    /// </summary>
    public class MowerStatus : NoCacheComponentBase, IMowerStatus, IErrorMessageHandler
    {
        protected readonly MowerNode MainNode;
        /// <summary>
        /// Command strings are written as Component.Function(arguments) and sent as text through
        /// SendHelper.
        /// </summary>
        private const string BatteryChargingMessage = "Battery.IsCharging()";
        private const string BatteryPercentMessage = "Battery.GetBatteryLevel()";
        private const string PowerModeMessage = "SystemPower.GetPowerMode()";
        private const string MowerStateMessage = "MowerApp.GetState()";
        private const string MowerErrorStateMessage = "MowerApp.GetError()";
        private const string MowerBlockedMessage = "Authentication.IsBlocked()";
        private const string MowerBlockedTimeMessage = "Authentication.GetBlockedTime()";
        private const string GetMessageMessage = "Messages.GetMessage(index:{0})";
        private const string NumberOfMessagesMessage = "Messages.GetNumberOfMessages()";
        private const string MowerIsInChargingStationMessage = "Charger.IsChargingPowerConnected()";
        private const string ClearMessagesMessage = "Messages.EraseAllMessages()";
        private const string KeepAliveMessage = "SystemPower.KeepAlive()";
        private const string PowerCycleMessage = "SystemPower.PowerCycle(cycleTime:0)";
        private const string ShutdownMessage = "SystemPower.EnterShutdown()";
        private const string BatteryLowPowerMessage = "BMSPower.SetStateUltraLow()";
        private const string ErrorConfirmableMessage = "MowerApp.IsErrorConfirmable()";
        private const string ConfirmErrorMessage = "MowerApp.ConfirmError()";
        private const string ClearStartupSequenceRequiredMessage = "System.ClearStartupSequenceRequired()";
        /// <summary>
        /// Parameter names that the getters read out of reply parameter sets.
        /// </summary>
        private const string IsBlockedValue = "isBlocked";
        private const string BatteryChargingValue = "isCharging";
        private const string BatteryPercentValue = "batteryLevel";
        private const string MowerIsInChargingStationValue = "isChargingPowerConnected";
        private const string PowerModeValue = "mode";
        private const string MowerStateValue = "mowerState";
        private const string MowerErrorCodeValue = "errorCode";
        private const string NumberOfMessagesValue = "numberOfMessages";
        private const string MessageTimeValue = "time";
        private const string MessageCodeValue = "code";
        private const string ExtMessageCodeValue = "errCode";
        private const string MessageSeverityValue = "severity";
        private const string MessageLongitudeValue = "lon";
        private const string MessageLatitudeValue = "lat";
        private const string ConfirmableValue = "confirmable";
        private const string MowerBlockedTimeValue = "blockedTime";
        /// <summary>
        /// Compared with the mowerState byte from MowerApp.GetState(); a state of 8 makes
        /// GetIsInErrorState true, and a state of 3 makes GetIsInFatalErrorState true.
        /// </summary>
        private const byte ErrorState = 8;
        private const byte FatalErrorState = 3;
        /// <summary>
        /// The battery-management node answers battery queries and is the fallback target for
        /// ShutdownMower; the installer node is used only as the fallback for RestartMower.
        /// </summary>
        private readonly MowerNode _bmsNode;
        private readonly MowerNode _mainInstallerNode;

        public MowerStatus(SendHelper sendHelper, MowerNode mainNode, MowerNode bmsNode, MowerNode mainInstallerNode, IOperatingStatistics operatingStatistics = null)
            : base(sendHelper)
        {
            MainNode = mainNode;
            _bmsNode = bmsNode;
            _mainInstallerNode = mainInstallerNode;
            // With no statistics object given, one is built on the same SendHelper.
            OperatingStatistics = operatingStatistics ?? new OperatingStatistics(sendHelper);
        }

        public IOperatingStatistics OperatingStatistics { get; }

        public async Task<IEnumerable<MowerMessage>> GetMessages(CancellationToken cancellationToken)
        {
            var messages = new List<MowerMessage>();

            // Chooses between the bulk linked-message read and the per-index read, depending on
            // whether the device has the Messages.GetExtendedInfoPath command.
            if (SendHelper.CommandExists("Messages", "GetExtendedInfoPath"))
            {
                messages = await GetLinkedErrorMessages();
            }
            else
            {
                var numberOfMessages = await GetNumberOfMessages();
                // An unknown count yields null rather than an empty list, so the caller can tell
                // an unanswered query from an empty log.
                if (numberOfMessages == null)
                {
                    return null;
                }

                // Messages are fetched one after another, one request for each index from 0 to
                // count minus 1; a count of 3 sends requests for indexes 0, 1 and 2.
                for (uint i = 0; i < numberOfMessages; i++)
                {
                    var message = await GetMessage(i);
                    messages.Add(message);
                }
            }

            return messages;
        }

        public async Task<MowerMessage> GetMessage(uint index)
        {
            // The index is put into the command text, so index 3 sends
            // "Messages.GetMessage(index:3)".
            var parameters = await SendHelper.GetAll(string.Format(GetMessageMessage, index));

            // These defaults remain when the reply has no time or severity parameter.
            var message = new MowerMessage { TimeStamp = new DateTime(1970, 1, 1), Severity = MessageSeverity.Unknown };
            if (parameters.TryGetValue(MessageTimeValue, out var messageTime))
            {
                // The raw time value is read as a signed 32-bit integer and turned into a DateTime
                // by the ToDateTime extension.
                var timeStamp = Convert.ToInt32(messageTime.Value).ToDateTime();
                message.TimeStamp = timeStamp;
            }

            if (parameters.TryGetValue(MessageCodeValue, out var messageCode))
            {
                message.Code = Convert.ToUInt32(messageCode.Value);
            }

            if (parameters.TryGetValue(MessageSeverityValue, out var severity))
            {
                var unsignedSeverity = Convert.ToUInt16(severity.Value);
                // The numeric severity is cast directly to the MessageSeverity enum.
                message.Severity = (MessageSeverity)unsignedSeverity;
            }

            if (parameters.TryGetValue(MessageLatitudeValue, out var latitude))
            {
                message.LatitudeTenthsMicroDegrees = Convert.ToInt32(latitude.Value);
            }

            if (parameters.TryGetValue(MessageLongitudeValue, out var longitude))
            {
                message.LongitudeTenthsMicroDegrees = Convert.ToInt32(longitude.Value);
            }

            return message;
        }

        /// <summary>
        /// Reads every message in one request and attaches the extended error codes that belong to
        /// each message as its linked errors.
        /// </summary>
        public async Task<List<MowerMessage>> GetLinkedErrorMessages()
        {
            var errorMessages = new List<MowerMessage>();

            var response = await SendHelper.NativeAttributesHandler.GetAsync("Messages/Messages", CancellationToken.None, 10000, false, true);

            if (!response.Success)
            {
                // A failed request returns an empty list, so the caller cannot tell it apart from
                // a mower that has no messages.
                return errorMessages;
            }

            // Items are read as pairs, a message entry followed by its raw extended-info entry;
            // six items give three messages, taken from items 0, 2 and 4, with raw data in items
            // 1, 3 and 5.
            for (int i = 0; i < response.Items.Count; i += 2)
            {
                var parameters = response.Items[i].Parameters;
                var message = new MowerMessage { TimeStamp = new DateTime(1970, 1, 1), Severity = MessageSeverity.Unknown };

                if (parameters.TryGetValue(MessageCodeValue, out var messageCode))
                {
                    message.Code = messageCode.ValueAsUInt32;
                }

                if (parameters.TryGetValue(MessageTimeValue, out var messageTime))
                {
                    message.TimeStamp = messageTime.ValueAsUInt32.ToDateTime();
                }

                if (parameters.TryGetValue(MessageSeverityValue, out var severity))
                {
                    message.Severity = (MessageSeverity)severity.ValueAsUInt16;
                }

                if (parameters.TryGetValue(MessageLatitudeValue, out var latitude))
                {
                    message.LatitudeTenthsMicroDegrees = latitude.ValueAsInt32;
                }

                if (parameters.TryGetValue(MessageLongitudeValue, out var longitude))
                {
                    message.LongitudeTenthsMicroDegrees = longitude.ValueAsInt32;
                }

                var linkedErrors = new List<MowerMessage>();
                // The second item of each pair holds undecoded bytes, and these are parsed again
                // by the same attributes handler.
                var data = (RalretraParser.RawRalretraAttribute)(object)response.Items[i + 1];
                if (data.RawData.Length != 0)
                {
                    var linkedErrorCodes = SendHelper.NativeAttributesHandler.Get(data.RawData);
                    if (linkedErrorCodes.Items.Count != 0)
                    {
                        foreach (var item in linkedErrorCodes.Items)
                        {
                            var linkedError = new MowerMessage();
                            // Only entries that carry an errCode parameter become linked errors.
                            if (item.Parameters.TryGetValue(ExtMessageCodeValue, out var linkedErrorCode))
                            {
                                linkedError.Code = linkedErrorCode.ValueAsUInt32;
                                // Each linked error takes its parent's severity, time and
                                // position, so only its code differs from the parent.
                                linkedError.Severity = message.Severity;
                                linkedError.TimeStamp = message.TimeStamp;
                                linkedError.LongitudeTenthsMicroDegrees = message.LongitudeTenthsMicroDegrees;
                                linkedError.LatitudeTenthsMicroDegrees = message.LatitudeTenthsMicroDegrees;
                                linkedErrors.Add(linkedError);
                            }
                        }
                    }
                }

                if (linkedErrors.Count != 0)
                {
                    message.LinkedErrors.AddRange(linkedErrors);
                }

                errorMessages.Add(message);
            }

            return errorMessages;
        }

        public async Task<uint?> GetNumberOfMessages()
        {
            return await SendHelper.GetNullableUInt32(NumberOfMessagesMessage, NumberOfMessagesValue);
        }

        public async Task<bool> ClearStartUpSequence()
        {
            // Success means the command did not report failure; no reply value is read.
            var result = await SendHelper.ExecFunction(ClearStartupSequenceRequiredMessage);

            return !result.Failed;
        }

        public async Task<bool> ClearMessages()
        {
            var response = await SendHelper.ExecFunction(ClearMessagesMessage);
            return !response.Failed;
        }

        public Task<bool> ConfirmWarnings()
        {
            // Sends nothing to the mower and always reports success.
            return Task.FromResult(true);
        }

        public async Task<bool?> GetIsCharging(bool cached = true)
        {
            return await SendHelper.Get<bool?>(BatteryChargingMessage, BatteryChargingValue, _bmsNode);
        }

        public async Task<bool?> GetIsInPowerUpState(bool cached = true)
        {
            var powerMode = await SendHelper.Get<byte?>(PowerModeMessage, PowerModeValue, MainNode);

            // Power mode 0 counts as the power-up state; a missing mode gives null rather than
            // false.
            return powerMode?.Equals((byte)0);
        }

        public Task<bool?> GetIsInBootMode(bool cached = true)
        {
            // Always false, because nothing is queried.
            return Task.FromResult<bool?>(false);
        }

        public async Task<bool?> GetIsInFatalErrorState(bool cached = true)
        {
            var mowerState = await SendHelper.Get<byte?>(MowerStateMessage, MowerStateValue, MainNode);

            // For example, state 3 gives true, state 8 gives false, and no reply gives null.
            return mowerState?.Equals(FatalErrorState);
        }

        public async Task<bool?> GetIsInErrorState(bool cached = true)
        {
            var mowerState = await SendHelper.Get<byte?>(MowerStateMessage, MowerStateValue, MainNode);

            return mowerState?.Equals(ErrorState);
        }

        public virtual Task<bool?> GetIsEnterPinCodeRequired(bool cached = true)
        {
            // Always false here; subclasses replace this with a query of the operator login state.
            return Task.FromResult<bool?>(false);
        }

        public Task<bool?> GetFatalErrorDuringPowerUp(bool cached = true)
        {
            // Did not find any possibility to recognize this mode at the moment
            return Task.FromResult<bool?>(false);
        }

        public async Task<bool?> MessageListHasWarning(bool cached = true)
        {
            var mowerError = await SendHelper.Get<uint?>(MowerErrorStateMessage, MowerErrorCodeValue, MainNode);

            // The negation is lifted over null: errorCode 0 gives false, any other code gives
            // true, and no reply stays null.
            return !mowerError?.Equals(0u); //Since MowerError is 0 when there is no error
        }

        public async Task<bool> RestartMower()
        {
            // If the main node rejects the power cycle, the same command is sent again through the
            // installer node, and the result of that second attempt is returned.
            var response = await SendHelper.ExecFunction(PowerCycleMessage, MainNode);
            if (response.Failed)
            {
                response = await SendHelper.ExecFunction(PowerCycleMessage, _mainInstallerNode);
            }

            return !response.Failed;
        }

        public async Task<bool> KeepAlive()
        {
            var response = await SendHelper.ExecFunction(KeepAliveMessage, MainNode);
            return !response.Failed;
        }

        public Task<bool> KeepAliveAvailable()
        {
            // The command check is synchronous, and its result is wrapped in a completed task.
            return Task.FromResult(SendHelper.CanExecuteCommand(KeepAliveMessage));
        }

        public async Task<bool> ConfirmFault()
        {
            var result = await SendHelper.ExecFunction(ConfirmErrorMessage, MainNode);
            return !result.Failed;
        }

        public async Task<bool?> GetIsBlocked(bool cached = true)
        {
            return await SendHelper.Get<bool?>(MowerBlockedMessage, IsBlockedValue, MainNode);
        }

        public async Task<TimeSpan?> GetBlockedTime()
        {
            return await SendHelper.GetNullableTimeSpan(MowerBlockedTimeMessage, MowerBlockedTimeValue, MainNode, true);
        }

        public async Task<bool?> GetIsErrorConfirmable()
        {
            return await SendHelper.GetNullableBoolean(ErrorConfirmableMessage, ConfirmableValue, MainNode);
        }

        public virtual async Task<bool?> GetIsInChargingStation(bool cached = true)
        {
            return await SendHelper.Get<bool?>(MowerIsInChargingStationMessage, MowerIsInChargingStationValue, MainNode);
        }

        public async Task<byte?> GetBatteryPercent(bool cached = true)
        {
            return await SendHelper.Get<byte?>(BatteryPercentMessage, BatteryPercentValue, _bmsNode);
        }

        /// <summary>
        /// Tries an orderly shutdown on the main node first and, if that fails, puts the
        /// battery-management unit into its ultra-low state instead.
        /// </summary>
        public virtual async Task<bool> ShutdownMower()
        {
            var response = await SendHelper.ExecFunction(ShutdownMessage, MainNode);
            if (response.Failed)
            {
                response = await SendHelper.ExecFunction(BatteryLowPowerMessage, _bmsNode);
            }

            return !response.Failed;
        }

        public async Task<bool?> CheckOperatorLoggedIn()
        {
            // Unlike the other getters, no node is passed, so the node is whatever SendHelper
            // chooses by default.
            return await SendHelper.GetNullableBoolean("Authentication.IsOperatorLoggedIn()", "operatorLoggedIn");
        }

        public Task<bool> HasMessages()
        {
            // Reports only whether the main node has the per-index GetMessage command; the number
            // of stored messages is not checked.
            if (SendHelper.CommandExists("Messages", "GetMessage", MainNode))
            {
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }
    }
}
