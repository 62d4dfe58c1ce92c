/*
 * Implements the mower settings for this mower model. It formats text commands and sends them
 * through the SendHelper inherited from NoCacheComponentBase, mostly addressed to MainNode, and
 * turns each response's Failed flag into a bool. Getters pull one named field out of a reply,
 * while many writes go through TryExecuteCommand, which counts a command the mower cannot run as
 * success. Charging-station pairing sends a pairing command and then polls the front and rear loop
 * sensors until both read above a fixed quality limit, a timeout passes or cancellation is
 * requested. TransferMowerSettings replays a snapshot as calendar, driving and system settings,
 * and the clone-file methods read, write and checksum binary site and API data through the native
 * attributes handler.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Exceptions;
using JalveLor.NativeAttributes.Commands;
using JalveLor.NativeAttributes.Models;
using JalveLor.Robotics.Cloud.MowerClones;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.DriveSettings;
using JalveLor.Robotics.Models.Snapshot.GPS;
using JalveLor.Robotics.Models.Snapshot.Settings;
using JalveLor.Robotics.Models.Snapshot.Timer;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.AlleZo;
using static JalveLor.Robotics.Cloud.MowerClones.MowerCloneFileTypeExtensions;

namespace JalveLor.Robotics.MowerInterface.G4 {
    /// <summary>
    /// The object holds no state besides the injected node, the two loop sensors and the logger, so
    /// each getter that sends a command asks the mower again on every call and two calls can return
    /// different values.
    /// </summary>
    public class MowerSettings : NoCacheComponentBase, IMowerSettings, IComponentReady {
        /// <summary>
        /// Command templates. Their {0}-style placeholders are filled with string.Format, so a bool
        /// passed straight in appears as True or False. Callers that need another spelling convert
        /// the value first, either to 1/0 or with ToMessageValue.
        /// </summary>
        private const string GetTimeMessage = "SysTime.GetLocalTime()";
        private const string SetTimeMessage = "SysTime.SetLocalTime(unixTime:{0})";
        private const string NewStartupSequenceMessage = "System.SetStartupSequenceRequired()";
        private const string SetSimulatedLoopSignalMessage = "LoopReceiver.SetSimulation(OnOff:{0})";
        private const string GetIsSimulatedLoopSignalMessage = "LoopReceiver.GetSimulation()";
        private const string ResetToUserDefaultMessage = "System.ResetToUserDefault()";
        private const string RemoveAllSeltedorConnectPairingsMessage = "SeltedorConnect.RemoveAllPairings()";
        private const string SetEcoModeEnabledMessage = "ChargingStation.SetEcoModeEnabled(ecoModeEnabled:{0})";
        private const string GetFeatureConfigVersionMessage = "System.GetFeatureConfigVersion()";
        private const string SetFeatureConfigVersionMessage = "System.SetFeatureConfigVersion(group:{0}, type:{1}, variant:{2})";
        private const string GetFeatureConfigVersionStringMessage = "System.GetFeatureConfigVerionString()";
        private const string SetFeatureConfigVersionStringMessage = "System.SetFeatureConfigVerionString(configVersion:\"{0}\")";
        private const string InitiateTemporaryPairingMessage = "ChargingStation.InitiateNewPairingTemporaryPeriodTime()";
        private const string GetForceDemoMode = "MowerApp.GetForceDemoMode()";
        private const string SetForceDemoMode = "MowerApp.SetForceDemoMode(enable:{0})";
        private const string GetLonaEnabledMessage = "Lona.GetEnabled()";
        private const string SetLonaEnabledMessage = "Lona.SetEnabled(enabled:{0})";
        private const string GetRegulateToZeroAvailableMessage = "PatternFollowGuideLevel.GetRegulateToZeroAvailable()";
        private const string GetRegulateToZeroEnabledMessage = "PatternFollowGuideLevel.GetRegulateToZero()";
        private const string SetRegulateToZeroEnabledMessage = "PatternFollowGuideLevel.SetRegulateToZero(regulateToZero:{0})";
        private const string GetPeriodTimeMessage = "LoopReceiver.GetPeriodTime()";
        private const string SetPeriodTimeMessage = "LoopReceiver.SetPeriodTime(periodTime:{0})";
        private const string SetTemporaryPeriodTimeMessage = "LoopReceiver.SetTemporaryPeriodTime(temporaryPeriodTime:{0})";
        private const string SetTemporaryPeriodTimeCsMessage = "CSLoopSystem.SetTemporaryPeriod(period:{0})";
        private const string GetEcoModeEnabledMessage = "ChargingStation.GetEcoModeEnabled()";
        private const string SetHeatSupervisionMessage = "HeatDetector.SetUnderCurrentTestEnabled(enabled:{0})";
        private const string GetHeatSupervisionMessage = "HeatDetector.GetUnderCurrentTestEnabled()";
        private const string SetPsuNominalCurrentMessage = "HeatDetector.SetPSUNominalCurrent(nominalCurrent:{0})";
        private const string GetPsuNominalCurrentMessage = "HeatDetector.GetPSUNominalCurrent()";
        private const string TemporaryPairWithSerialMessage = "ChargingStation.InitiateTemporaryPairingWithSerial(serial:{0})";
        private const string InitiateTemporaryPairingAutoSyncMessage = "ChargingStation.InitiateTemporaryPairingAutoSync()";
        private const string PairWithSerialNumberMessage = "ChargingStation.InitiateNewPairingWithSerial(serial:{0})";
        private const string IsChargingStationConnectedMessage = "ChargingStation.GetCsConnected()";
        private const string GetConnectedChargingStationSerialNumberMessage = "ChargingStation.GetCsSerial()";
        private const string GetObstacleAvoidanceEnabledMessage = "ObstacleAvoidance.GetEnabled()";
        private const string SetObstacleAvoidanceEnabledMessage = "ObstacleAvoidance.SetEnabled(enabled:{0})";
        private const string GetSpeedRestrictionEnabledMessage = "ObjectSensor.GetSpeedRestrictionEnabled()";
        private const string SetSpeedRestrictionEnabledMessage = "ObjectSensor.SetSpeedRestrictionEnabled(isEnabled:{0})";
        private const string GetBounceTurnEnabledMessage = "DrivingSettings.GetBounceEnabled()";
        private const string SetBounceTurnEnabledMessage = "DrivingSettings.SetBounceEnabled(bounceEnabled:{0})";
        private const string GetBatteryLevelGoingHomeMessage = "DrivingSettings.GetBatteryLevelGoingHome()";
        private const string SetBatteryLevelGoingHomeMessage = "DrivingSettings.SetBatteryLevelGoingHome(batteryLevelGoingHome:{0})";
        private const string SetTimeZoneMessage = "Clock.SetTimeZone(timeZone:{0})";
        private const string SetOffsetMessage = "Clock.SetOffset(offset:{0})";
        private const string GetClockLocalTimeMessage = "Clock.GetLocalTime()";
        private const string SetClockLocalTimeMessage = "Clock.SetLocalTime(localTime:{0})";
        private const string SetAutomaticTimeSyncMessage = "Clock.SetAutomaticSync(automaticSync:{0})";
        private const string GetTimezoneMessage = "Clock.GetTimeZone()";
        private const string GetAutomaticTimeSyncMessage = "Clock.GetAutomaticSync()";
        private const string ChangeSiteMessage = "SiteManager.ChangeSite(siteId:{0})";
        /// <summary>
        /// Names of the fields read out of a reply. Each must match the parameter name the mower
        /// uses in its answer; for example, the SysTime reading is taken from unixTime and the
        /// Clock reading from localTime.
        /// </summary>
        private const string AutomaticTimeSyncValue = "automaticSync";
        private const string TimeZoneValue = "timeZone";
        private const string LocalTimeValue = "localTime";
        private const string IsChargingStationConnectedValue = "connected";
        private const string ConnectedChargingStationSerialNumberValue = "serial";
        private const string NominalCurrentValue = "nominalCurrent";
        private const string TimeValue = "unixTime";
        private const string IsSimulatedLoopSignalValue = "OnOff";
        private const string PeriodTimeValue = "periodTime";
        private const string EcoModeEnabledValue = "ecoModeEnabled";
        private const string ConfigGroupValue = "group";
        private const string ConfigTypeValue = "type";
        private const string ConfigVariantValue = "variant";
        private const string ConfigVersionValue = "configVersion";
        private const string EnabledValue = "enabled";
        private const string IsEnabledValue = "isEnabled";
        private const string BounceEnabledValue = "bounceEnabled";
        private const string BatteryLevelGoingHomeValue = "batteryLevelGoingHome";
        /// <summary>
        /// Calendar commands and reply keys. AddTask takes a start, a duration and one flag per
        /// weekday from Monday to Sunday, in that order, and SetCalendarTasks must fill the nine
        /// placeholders in the same order.
        /// </summary>
        private const string NumberOfTasksMessage = "Calendar.GetNumberOfTasks()";
        private const string GetTaskByIndexMessage = "Calendar.GetTask(index:{0})";
        private const string DeleteAllTasksMessage = "Calendar.DeleteAllTasks()";
        private const string AddTaskMessage = "Calendar.AddTask(start:{0}, duration:{1}, useOnMonday:{2}, useOnTuesday:{3}, useOnWednesday:{4}, useOnThursday:{5}, useOnFriday:{6}, useOnSaturday:{7}, useOnSunday:{8})";
        private const string NumberOfTasksValue = "numberOfTasks";
        private const string TaskStartValue = "start";
        private const string TaskDurationValue = "duration";
        private const string TaskUseOnMondayValue = "useOnMonday";
        private const string TaskUseOnTuesdayValue = "useOnTuesday";
        private const string TaskUseOnWednesdayValue = "useOnWednesday";
        private const string TaskUseOnThursdayValue = "useOnThursday";
        private const string TaskUseOnFridayValue = "useOnFriday";
        private const string TaskUseOnSaturdayValue = "useOnSaturday";
        private const string TaskUseOnSundayValue = "useOnSunday";
        /// <summary>
        /// Signal quality must be strictly greater than this limit, so an integer reading of 99
        /// fails and 100 passes. Both loop sensors must meet it in the same reading.
        /// </summary>
        private const int LoopSensorQualityLowerLimit = 99;
        /// <summary>
        /// Timeout in milliseconds, passed to the checksum requests, to the fallback checksum call
        /// and to the raw write of the current site.
        /// </summary>
        private const int CloneChecksumTimeout = 10_000;
        /// <summary>
        /// Node that most commands are addressed to. Commands in this class that pass no node, or a
        /// null node, are sent without naming it.
        /// </summary>
        protected readonly MowerNode MainNode;
        /// <summary>
        /// The front and rear sensors are polled by the pairing methods to decide whether the
        /// charging station's loop signal is being received.
        /// </summary>
        private readonly LoopSensor _frontLoopSensor;
        private readonly LoopSensor _rearLoopSensor;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only stores its collaborators; constructing the object sends nothing to the mower.
        /// </summary>
        public MowerSettings(MowerNode mainNode, LoopSensor frontLoopSensor, LoopSensor rearLoopSensor, SendHelper sendHelper) : base(sendHelper) {
            MainNode = mainNode;
            _frontLoopSensor = frontLoopSensor;
            _rearLoopSensor = rearLoopSensor;
        }

        /// <summary>
        /// Sent to MainNode. A true result only means the response was not marked Failed.
        /// </summary>
        public async Task<bool> FactoryReset() {
            return !(await SendHelper.ExecFunction(ResetToUserDefaultMessage, MainNode)).Failed;
        }

        /// <summary>
        /// Unlike FactoryReset, this command is sent without a node argument.
        /// </summary>
        public async Task<bool> RemoveAllSeltedorConnectPairings() {
            return !(await SendHelper.ExecFunction(RemoveAllSeltedorConnectPairingsMessage)).Failed;
        }

        /// <inheritdoc />
        public async Task<bool> NewStartupSequence(ushort pinCode) {
            //pinCode not used anymore in this call.
            return !(await SendHelper.ExecFunction(NewStartupSequenceMessage, null, 10_000)).Failed;
        }

        /// <summary>
        /// Reads the ecoModeEnabled field of the reply from MainNode, sending the command on every
        /// call.
        /// </summary>
        public async Task<bool?> GetEcoMode(bool cached = true) {
            return await SendHelper.Get<bool?>(GetEcoModeEnabledMessage, EcoModeEnabledValue, MainNode);
        }

        /// <summary>
        /// Goes through TryExecuteCommand, so on a mower that cannot run the eco-mode command it
        /// returns true without sending anything. The error is logged only when a sent command
        /// fails.
        /// </summary>
        public async Task<bool> SetEcoMode(bool enabled) {
            var success = await TryExecuteCommand(string.Format(SetEcoModeEnabledMessage, enabled));
            if (!success) _logger.Error("Unable to set eco mode.");
            return success;
        }

        /// <summary>
        /// Looks up the GetBounceEnabled function of the DrivingSettings group on MainNode without
        /// sending a command, and wraps the answer in a completed task.
        /// </summary>
        public Task<bool> GetBounceTurnExists() {
            return Task.FromResult(SendHelper.CommandExists("DrivingSettings", "GetBounceEnabled", MainNode));
        }

        public async Task<bool?> GetBounceTurnEnabled() {
            return await SendHelper.Get<bool?>(GetBounceTurnEnabledMessage, BounceEnabledValue, MainNode);
        }

        /// <summary>
        /// The bool is formatted as True or False, and the command is sent without a node.
        /// </summary>
        public async Task<bool> SetBounceTurnEnabled(bool enabled) {
            return !(await SendHelper.ExecFunction(string.Format(SetBounceTurnEnabledMessage, enabled))).Failed;
        }

        /// <summary>
        /// Unlike most getters here, this read is sent without naming MainNode.
        /// </summary>
        public async Task<uint?> GetBatteryLevelGoingHome() {
            return await SendHelper.Get<uint?>(GetBatteryLevelGoingHomeMessage, BatteryLevelGoingHomeValue);
        }

        public async Task<bool> SetBatteryLevelGoingHome(uint level) {
            return !(await SendHelper.ExecFunction(string.Format(SetBatteryLevelGoingHomeMessage, level))).Failed;
        }

        /// <summary>
        /// Fills the placeholder with 50 so that a complete command string is passed to
        /// CanExecuteCommand. Nothing is sent to the mower.
        /// </summary>
        public bool SetBatteryLevelGoingHomeExists() {
            return SendHelper.CanExecuteCommand(string.Format(SetBatteryLevelGoingHomeMessage, 50));
        }

        /// <summary>
        /// The id is passed to SiteManager.ChangeSite, so setting the current site switches the
        /// mower to that site.
        /// </summary>
        public async Task<bool> SetCurrentSiteId(uint currentSiteId) {
            return !(await SendHelper.ExecFunction(string.Format(ChangeSiteMessage, currentSiteId))).Failed;
        }

        public ICorridorItem GetCorridorItem(byte index, bool cached = true) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Prefers the Clock command when the mower can run it and otherwise uses the SysTime call,
        /// each with its own reply key. The uint seconds are converted with ToDateTime, and a null
        /// reading gives null.
        /// </summary>
        public async Task<DateTime?> GetDateTime(bool cached = true) {
            uint? result;

            if (SendHelper.CanExecuteCommand(GetClockLocalTimeMessage)) {
                result = await SendHelper.Get<uint?>(GetClockLocalTimeMessage, LocalTimeValue);
            } else {
                result = await SendHelper.Get<uint?>(GetTimeMessage, TimeValue);
            }

            return result?.ToDateTime();
        }

        /// <summary>
        /// Converts the time to a Unix timestamp once and sends it with whichever setter the mower
        /// supports, mirroring the choice in GetDateTime. The Clock template is tested with its
        /// placeholder still unfilled.
        /// </summary>
        public async Task<bool> SetDateTime(DateTime time) {
            var unixTime = time.ToUnixTimeStamp();
            IResponse response;

            if (SendHelper.CanExecuteCommand(SetClockLocalTimeMessage)) {
                response = await SendHelper.ExecFunction(string.Format(SetClockLocalTimeMessage, unixTime));
            } else {
                response = await SendHelper.ExecFunction(string.Format(SetTimeMessage, unixTime));
            }

            return !response.Failed;
        }

        /// <summary>
        /// Sends 1 or 0 rather than True or False. Because it uses TryExecuteCommand, a command the
        /// mower cannot run also yields true.
        /// </summary>
        public async Task<bool> SetHeatSupervision(bool enabled) {
            return await TryExecuteCommand(string.Format(SetHeatSupervisionMessage, enabled ? 1 : 0));
        }

        /// <summary>
        /// The enabled field is read without naming a node.
        /// </summary>
        public async Task<bool?> GetHeatSupervisionEnabled(bool cached = true) {
            return await SendHelper.Get<bool?>(GetHeatSupervisionMessage, EnabledValue);
        }

        public async Task<bool> SetPSUNominalCurrent(uint current) {
            return !(await SendHelper.ExecFunction(string.Format(SetPsuNominalCurrentMessage, current))).Failed;
        }

        /// <summary>
        /// The return type is a non-nullable uint, so unlike the other getters this one has no null
        /// result for a missing value.
        /// </summary>
        public async Task<uint> GetPSUNominalCurrent(bool cached = true) {
            return await SendHelper.Get<uint>(GetPsuNominalCurrentMessage, NominalCurrentValue);
        }

        public Task<bool> SetCorridorItem(byte loopWire, sbyte minDistanceToWire, sbyte maxDistanceToWire, WireInGuideState wireInGuideState, bool autoDistanceEnabled) {
            // CorridorItems are not supported in this model
            return Task.FromResult(true);
        }

        /// <summary>
        /// Reads the task count first and then requests each task by index, from 0 to count minus
        /// 1. A null count gives an empty list. A task whose request fails is skipped, so the list
        /// can be shorter than the count.
        /// </summary>
        public async Task<List<CalendarTask>> GetCalendarTasks() {
            var calendarTasks = new List<CalendarTask>();

            var numberOfTasks = await SendHelper.GetNullableUInt32(NumberOfTasksMessage, NumberOfTasksValue, MainNode);
            if (numberOfTasks is not null) {
                for (var i = 0; i < numberOfTasks; i++) {
                    // This command works, but it is not documented and will not work in the future.
                    // No newer command available at the moment.
                    var result = await SendHelper.ExecFunction(string.Format(GetTaskByIndexMessage, i), MainNode);
                    if (result.Failed) continue;

                    // Missing fields become 0 or false, because Convert.ToUInt32 and
                    // Convert.ToBoolean turn null into their default values.
                    var start = Convert.ToUInt32(result.GetValueOrNull(TaskStartValue, false));
                    var duration = Convert.ToUInt32(result.GetValueOrNull(TaskDurationValue, false));
                    var useOnMonday = Convert.ToBoolean(result.GetValueOrNull(TaskUseOnMondayValue));
                    var useOnTuesday = Convert.ToBoolean(result.GetValueOrNull(TaskUseOnTuesdayValue));
                    var useOnWednesday = Convert.ToBoolean(result.GetValueOrNull(TaskUseOnWednesdayValue));
                    var useOnThursday = Convert.ToBoolean(result.GetValueOrNull(TaskUseOnThursdayValue));
                    var useOnFriday = Convert.ToBoolean(result.GetValueOrNull(TaskUseOnFridayValue));
                    var useOnSaturday = Convert.ToBoolean(result.GetValueOrNull(TaskUseOnSaturdayValue));
                    var useOnSunday = Convert.ToBoolean(result.GetValueOrNull(TaskUseOnSundayValue));

                    // Start and end are cut to whole hours by integer division by 60. For example,
                    // start 510 and duration 90 give startHour 8 and endHour (510 + 90) / 60 = 10;
                    // leftover minutes are dropped.
                    var startHour = (int)(start / 60);
                    var endHour = (int)((start + duration) / 60);

                    // Each weekday flag that is set adds one DayOfWeek to EnabledWeekDays, in
                    // order from Monday to Sunday.
                    var task = new CalendarTask { Start = new(startHour), End = new(endHour) };

                    if (useOnMonday) task.EnabledWeekDays.Add(DayOfWeek.Monday);
                    if (useOnTuesday) task.EnabledWeekDays.Add(DayOfWeek.Tuesday);
                    if (useOnWednesday) task.EnabledWeekDays.Add(DayOfWeek.Wednesday);
                    if (useOnThursday) task.EnabledWeekDays.Add(DayOfWeek.Thursday);
                    if (useOnFriday) task.EnabledWeekDays.Add(DayOfWeek.Friday);
                    if (useOnSaturday) task.EnabledWeekDays.Add(DayOfWeek.Saturday);
                    if (useOnSunday) task.EnabledWeekDays.Add(DayOfWeek.Sunday);

                    calendarTasks.Add(task);
                }
            }

            return calendarTasks;
        }

        /// <summary>
        /// Replaces the whole calendar. A null or empty list returns true and leaves the mower's
        /// existing tasks in place; otherwise every task is deleted first and then each one is
        /// added in list order.
        /// </summary>
        public async Task<bool> SetCalendarTasks(List<CalendarTask> calendarTasks) {
            if (calendarTasks == null || !calendarTasks.Any()) return true;

            // If the delete fails nothing is added, so the old calendar stays as it was.
            if ((await SendHelper.ExecFunction(DeleteAllTasksMessage, MainNode)).Failed) {
                _logger.Error("Unable to delete all calendar tasks.");
                return false;
            }

            foreach (var task in calendarTasks) {
                // The duration is sent as End minus Start in seconds: if Start gives 28800 and End
                // gives 36000, the duration is 7200. Each weekday flag is true when that day
                // appears in EnabledWeekDays. A failed add stops the loop, so the tasks added so
                // far stay on the mower and the rest are missing.
                if ((await SendHelper.ExecFunction(string.Format(AddTaskMessage,
                        task.Start.GetTotalSeconds(),
                        task.End.GetTotalSeconds() - task.Start.GetTotalSeconds(),
                        task.EnabledWeekDays.Any(x => x == DayOfWeek.Monday),
                        task.EnabledWeekDays.Any(x => x == DayOfWeek.Tuesday),
                        task.EnabledWeekDays.Any(x => x == DayOfWeek.Wednesday),
                        task.EnabledWeekDays.Any(x => x == DayOfWeek.Thursday),
                        task.EnabledWeekDays.Any(x => x == DayOfWeek.Friday),
                        task.EnabledWeekDays.Any(x => x == DayOfWeek.Saturday),
                        task.EnabledWeekDays.Any(x => x == DayOfWeek.Sunday)))).Failed) {
                    _logger.Error($"Unable to set calendar task for {task.Start.Hour}:{task.Start.Minutes}.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true at once, without sending a pairing command, when both sensors already read
        /// above the limit. A null reading from either sensor ends the attempt with false.
        /// Otherwise it starts the temporary pairing on MainNode and polls both sensors through
        /// IsLoopSensorSignalOk until timeoutMs runs out.
        /// </summary>
        public async Task<bool> TryTemporaryPairToChargingStation(uint timeoutMs, CancellationToken cancellationToken) {
            var signalQualityFront = await _frontLoopSensor.GetSignalQuality();
            var signalQualityRear = await _rearLoopSensor.GetSignalQuality();

            if (signalQualityFront == null || signalQualityRear == null) return false;

            if (signalQualityFront > LoopSensorQualityLowerLimit && signalQualityRear > LoopSensorQualityLowerLimit) {
                return true;
            }

            // Check if RF loop signals are not OK, then send command to start RF signal sending
            var result = await SendHelper.ExecFunction(InitiateTemporaryPairingMessage, MainNode);
            if (result.Failed) {
                return false;
            }

            return await IsLoopSensorSignalOk(LoopSensorQualityLowerLimit, timeoutMs, _frontLoopSensor, _rearLoopSensor, cancellationToken);
        }

        public async Task<bool> ManuallySetTemporaryPeriodTime(uint timeoutMs, CancellationToken cancellationToken, List<MowerNode> loopNodes) {
            var rand = new Random();
            // rand.Next(0, 128) returns a value from 0 to 127, so the period is one of 128 values
            // spaced 22 apart, starting at 16900. A draw of 10 gives 16900 + 220 = 17120.
            var randomPeriodTime = 16900 + 22 * rand.Next(0, 128); // Valid range 16900-23724 micro seconds
            // Every loop node gets the same period. The first node that fails ends the method with
            // false, and the nodes before it keep the new value.
            foreach (var loopNode in loopNodes) {
                var result = await SendHelper.ExecFunction(string.Format(SetTemporaryPeriodTimeMessage, randomPeriodTime), loopNode);
                if (result.Failed) {
                    return false;
                }
            }

            // Send on main node as well to ensure the synchronizationHead gets an updated rtp
            var cs = await SendHelper.ExecFunction(string.Format(SetTemporaryPeriodTimeCsMessage, randomPeriodTime), MainNode);
            if (cs.Failed) {
                return false;
            }

            // Temporary pairing creating new loop sensor instances with update timeout 1 sec to quickly detect new period time
            var tempFrontLoopSensor = new LoopSensor(SendHelper, loopNodes.First(), _frontLoopSensor.SensorIndex, true, TimeSpan.FromSeconds(1));
            // New LoopSensor instances are built on the first and last loop node with the existing
            // sensor indexes, so with a single node both sensors share it. First and Last throw on
            // an empty list, and here that would happen only after the charging-station command
            // had been sent.
            var tempRearLoopSensor = new LoopSensor(SendHelper, loopNodes.Last(), _rearLoopSensor.SensorIndex, true, TimeSpan.FromSeconds(1));

            // Same test as in the other TryTemporaryPairToChargingStation: a null reading fails,
            // two readings above the limit succeed at once, and anything else is polled until
            // timeoutMs passes.
            var signalQualityFront = await tempFrontLoopSensor.GetSignalQuality();
            var signalQualityRear = await tempRearLoopSensor.GetSignalQuality();

            if (signalQualityFront == null || signalQualityRear == null) return false;

            if (signalQualityFront > LoopSensorQualityLowerLimit && signalQualityRear > LoopSensorQualityLowerLimit) {
                return true;
            }

            return await IsLoopSensorSignalOk(LoopSensorQualityLowerLimit, timeoutMs, tempFrontLoopSensor, tempRearLoopSensor, cancellationToken);
        }

        /// <summary>
        /// Only asks whether MainNode can run the auto-sync command; nothing is sent.
        /// </summary>
        public bool IsChargingStationAutoSyncAvailable() {
            return SendHelper.CanExecuteCommand(InitiateTemporaryPairingAutoSyncMessage, MainNode);
        }

        /// <summary>
        /// Polls for at most 30,000 ms with no cancellation. If the command fails, &amp;&amp; skips
        /// the polling and the method returns false.
        /// </summary>
        public async Task<bool> InitiateTemporaryPairToChargingStationAutoSync() {
            var response = await SendHelper.ExecFunction(InitiateTemporaryPairingAutoSyncMessage, MainNode);
            return !response.Failed && await IsLoopSensorSignalOk(LoopSensorQualityLowerLimit, 30_000, _frontLoopSensor, _rearLoopSensor, CancellationToken.None);
        }

        /// <summary>
        /// Sends no command. It polls the existing sensors for up to 3000 ms and reports whether
        /// both rise above the limit in that time.
        /// </summary>
        public async Task<bool> IsChargingStationConnectedAutoSync() {
            return await IsLoopSensorSignalOk(LoopSensorQualityLowerLimit, 3000, _frontLoopSensor, _rearLoopSensor, CancellationToken.None);
        }

        /// <summary>
        /// Sends the serial-number pairing request and reports only whether the response failed.
        /// Whether the station then connects is left to the callers that poll.
        /// </summary>
        public async Task<bool> InitiateTemporaryPairToChargingStation(uint serialNumber) {
            var command = string.Format(TemporaryPairWithSerialMessage, serialNumber);
            var result = await SendHelper.ExecFunction(command, MainNode);
            return !result.Failed;
        }

        /// <summary>
        /// Uses a 30,000 ms timeout and no cancellation token.
        /// </summary>
        public async Task<bool> TryTemporaryPairToChargingStation(uint serialNumber) {
            return await TryTemporaryPairToChargingStation(serialNumber, 30_000, CancellationToken.None);
        }

        public async Task<bool> TryTemporaryPairToChargingStation(uint serialNumber, uint timeoutMs, CancellationToken cancellationToken) {
            var result = await InitiateTemporaryPairToChargingStation(serialNumber);
            if (!result) return false;

            // Polls about once a second. Each pass waits first and then compares the elapsed time
            // with timeoutMs, so the first check comes about a second after the request and a
            // timeout is noticed only after a delay.
            var startedAt = DateTime.Now;
            while (!cancellationToken.IsCancellationRequested) {
                // 3 sec hardcoded in g4 code
                await Task.Delay(1000, cancellationToken);
                if (DateTime.Now > startedAt.AddMilliseconds(timeoutMs)) return false;

                // Success needs a connected charging station, whatever its serial, and both
                // sensors above the limit. A null or low reading just leads to another pass.
                // Cancelling while Task.Delay waits throws instead of returning false.
                if (await CheckIfChargingStationIsConnected()) {
                    // the connection with the charging station is established, now verify if the LoopSensor signals are ok or not
                    var signalQualityFront = await _frontLoopSensor.GetSignalQuality();
                    var signalQualityRear = await _rearLoopSensor.GetSignalQuality();

                    if (signalQualityFront != null && signalQualityRear != null) {
                        if (signalQualityFront > LoopSensorQualityLowerLimit && signalQualityRear > LoopSensorQualityLowerLimit) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the temporary variants, this sends the permanent pairing request and returns
        /// without polling for a connection.
        /// </summary>
        public async Task<bool> TryPairToChargingStation(uint serialNumber) {
            var command = string.Format(PairWithSerialNumberMessage, serialNumber);
            var result = await SendHelper.ExecFunction(command, MainNode);
            return !result.Failed;
        }

        /// <summary>
        /// Verify that the charging station is connected and that the serial number is the same as the provided one.
        /// </summary>
        /// <param name="serialNumber"> The targeted charging station serialnumber.</param>
        public async Task<bool> CheckIfChargingStationIsConnected(uint serialNumber) {
            // A null or false connected flag returns false before the serial is read. The serial
            // arrives as a nullable int and is compared with the uint argument after both widen,
            // so a null serial never matches.
            var isConnected = await SendHelper.GetNullableBoolean(IsChargingStationConnectedMessage, IsChargingStationConnectedValue, MainNode);
            if (isConnected is null) {
                return false;
            }

            if (isConnected == false) {
                return false;
            }

            var connectedChargingStationSerial = await GetConnectedChargingStationSerialNumber();
            return connectedChargingStationSerial == serialNumber;
        }

        /// <summary>
        /// Verify if a charging station is connected.
        /// </summary>
        public async Task<bool> CheckIfChargingStationIsConnected() {
            // An unreadable flag is treated the same as not connected.
            var isConnected = await SendHelper.GetNullableBoolean(IsChargingStationConnectedMessage, IsChargingStationConnectedValue, MainNode);
            return isConnected ?? false;
        }

        private async Task<int?> GetConnectedChargingStationSerialNumber() {
            return await SendHelper.GetNullableInt32(GetConnectedChargingStationSerialNumberMessage, ConnectedChargingStationSerialNumberValue, MainNode);
        }

        /// <summary>
        /// Sends a fixed value through SetPeriodTime, so it follows that method's success rule.
        /// </summary>
        public async Task<bool> ResetPeriodTime() {
            // 17000 is the get/set value which is most normal
            return await SetPeriodTime((ushort)17_000);
        }

        public async Task<bool> SetPeriodTime(ushort periodTime) {
            return !(await SendHelper.ExecFunction(string.Format(SetPeriodTimeMessage, periodTime))).Failed;
        }

        public async Task<bool> SetPeriodTime(ushort periodTime, uint timeoutMs, CancellationToken cancellationToken) {
            return await SetPeriodTime(periodTime);
        }

        public async Task<ushort?> GetPeriodTime(bool cached = true) {
            return await SendHelper.Get<ushort?>(GetPeriodTimeMessage, PeriodTimeValue);
        }

        public async Task<string> GetFeatureConfigVersionString(bool cached = true) {
            return await SendHelper.Get<string>(GetFeatureConfigVersionStringMessage, ConfigVersionValue);
        }

        /// <summary>
        /// Reads group, type and variant one after another, each with its own call to the same
        /// command, and returns null if any of the three is missing. The parts map to Major, Minor
        /// and Build, so group 2, type 1 and variant 5 give 2.1.5. SetFeatureConfigVersion sends
        /// the same three parts back.
        /// </summary>
        public async Task<Version> GetFeatureConfigVersion(bool cached = true) {
            var group = await GetFeatureConfigGroup(cached);
            var type = await GetFeatureConfigType(cached);
            var variant = await GetFeatureConfigVariant(cached);

            if (group == null || type == null || variant == null) return null;

            return new Version(group.Value, type.Value, variant.Value);
        }

        public async Task<ushort?> GetFeatureConfigGroup(bool cached = true) {
            return await SendHelper.Get<ushort?>(GetFeatureConfigVersionMessage, ConfigGroupValue);
        }

        public async Task<ushort?> GetFeatureConfigType(bool cached = true) {
            return await SendHelper.Get<ushort?>(GetFeatureConfigVersionMessage, ConfigTypeValue);
        }

        public async Task<ushort?> GetFeatureConfigVariant(bool cached = true) {
            return await SendHelper.Get<ushort?>(GetFeatureConfigVersionMessage, ConfigVariantValue);
        }

        public async Task<bool> SetFeatureConfigVersionString(string configVersion) {
            var result = await SendHelper.ExecFunction(string.Format(SetFeatureConfigVersionStringMessage, configVersion));
            return !result.Failed;
        }

        public async Task<bool> SetFeatureConfigVersion(Version version) {
            // A null version returns false without sending anything.
            if (version == null) return false;

            var result = await SendHelper.ExecFunction(string.Format(SetFeatureConfigVersionMessage, version.Major, version.Minor, version.Build));
            return !result.Failed;
        }

        public Task<bool?> GetAdvancedSlopeControlEnabled() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Enable or disable advanced slop control.
        /// </summary>
        public Task<bool> SetAdvancedSlopeControl(bool enabled) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get loop sensitivity.
        /// </summary>
        public Task<LoopSensitivity> GetLoopSensitivity() {
            throw new NotImplementedException();
        }

        public Task<bool> SetLoopSensitivity(LoopSensitivity loopSensitivity) {
            throw new NotImplementedException();
        }

        // We are reverse the response from Get_LoopSimulationCenter because this function return b true if the loop signal is simulated. We word this negativ
        public virtual async Task<bool?> GetLoopDetectionEnabled(bool cached = true) {
            // The mower reports whether the loop signal is simulated, so the value is negated. A
            // null reading stays null, because ! on a bool? keeps null.
            return !await SendHelper.Get<bool?>(GetIsSimulatedLoopSignalMessage, IsSimulatedLoopSignalValue, MainNode);
        }

        public async Task<bool> SetLoopDetection(bool enabled) {
            // Enabling detection turns simulation off, so true is sent as 0 and false as 1.
            return !(await SendHelper.ExecFunction(string.Format(SetSimulatedLoopSignalMessage, enabled ? 0 : 1), MainNode)).Failed;
        }

        /// <summary>
        /// Checks for ObstacleAvoidance GetAvailable on MainNode, which is a different function
        /// from the one GetObstacleAvoidanceEnabled calls.
        /// </summary>
        public Task<bool> GetObstacleAvoidanceExists() {
            return Task.FromResult(SendHelper.CommandExists("ObstacleAvoidance", "GetAvailable", MainNode));
        }

        public async Task<bool?> GetSpeedRestrictionEnabled() {
            return await SendHelper.Get<bool?>(GetSpeedRestrictionEnabledMessage, IsEnabledValue, MainNode);
        }

        public async Task<bool> SetSpeedRestrictionEnabled(bool enabled) {
            return !(await SendHelper.ExecFunction(string.Format(SetSpeedRestrictionEnabledMessage, enabled), MainNode)).Failed;
        }

        public Task<bool> GetSpeedRestrictionExists() {
            return Task.FromResult(SendHelper.CommandExists("ObjectSensor", "GetSpeedRestrictionEnabled", MainNode));
        }

        public async Task<bool?> GetObstacleAvoidanceEnabled() {
            return await SendHelper.Get<bool?>(GetObstacleAvoidanceEnabledMessage, EnabledValue, MainNode);
        }

        public async Task<bool> SetObstacleAvoidanceEnabled(bool enabled) {
            return !(await SendHelper.ExecFunction(string.Format(SetObstacleAvoidanceEnabledMessage, enabled), MainNode)).Failed;
        }

        public Task<bool?> GetAutoPassageHandlingEnabled() {
            throw new NotImplementedException();
        }

        public Task<bool> SetAutoPassageHandling(bool enabled) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get garden shape.
        /// </summary>
        public Task<GardenShape> GetGardenShape() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set garden shape.
        /// </summary>
        public Task<bool> SetGardenShape(GardenShape gardenShape) {
            throw new NotImplementedException();
        }

        public Task<bool> SetOverrideMow(int overrideTime) {
            throw new NotImplementedException();
        }

        public async Task<bool?> GetDemoModeEnabled() {
            // Reads the enable field of the demo-mode reply without naming a node. The setter
            // formats its flag with ToMessageValue rather than plain True or False.
            return await SendHelper.GetNullableBoolean(GetForceDemoMode, "enable");
        }

        public async Task<bool> SetDemoMode(bool enabled) {
            var command = string.Format(SetForceDemoMode, enabled.ToMessageValue());
            return !(await SendHelper.ExecFunction(command)).Failed;
        }

        /// <summary>
        /// Whether the Lona getter can run is taken as whether the feature exists; the setter
        /// itself is not tested.
        /// </summary>
        public bool GetLonaExists() {
            return SendHelper.CanExecuteCommand(GetLonaEnabledMessage);
        }

        public async Task<bool?> GetLonaEnabled() {
            return await SendHelper.GetNullableBoolean(GetLonaEnabledMessage, EnabledValue);
        }

        public async Task<bool> SetLonaEnabled(bool enabled) {
            var command = string.Format(SetLonaEnabledMessage, enabled.ToMessageValue());
            return !(await SendHelper.ExecFunction(command)).Failed;
        }

        public async Task<bool?> GetRegulateToZeroAvailable() {
            // The reply keys for the regulate-to-zero calls are written inline here rather than
            // taken from the constants above.
            return await SendHelper.GetNullableBoolean(GetRegulateToZeroAvailableMessage, "regulateToZeroAvailable");
        }

        public async Task<bool?> GetRegulateToZeroEnabled() {
            return await SendHelper.GetNullableBoolean(GetRegulateToZeroEnabledMessage, "regulateToZero");
        }

        public async Task<bool> SetRegulateToZeroEnabled(bool enabled) {
            var command = string.Format(SetRegulateToZeroEnabledMessage, enabled.ToMessageValue());
            return !(await SendHelper.ExecFunction(command)).Failed;
        }

        /// <summary>
        /// Calibrates guide.
        /// </summary>
        public Task<bool> CalibrateGuide() {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Set wheel motor pattern.
        /// </summary>
        public Task<bool> SetWheelMotorPattern(WheelMotorPattern wheelMotorPattern) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Applies calendar tasks, then driving settings, then system settings. Because &amp; does
        /// not short-circuit, each step runs even after an earlier one failed, and the result is
        /// true only when all succeed. snapshot and its Timer must not be null, since CalendarTasks
        /// is read without a null check.
        /// </summary>
        public async Task<bool> TransferMowerSettings(SnapshotModel snapshot, ushort pinCode = 0, bool hasHeadlights = true, bool hasComboard = true, bool hasCuttingHeight = true) {
            var success = await SetCalendarTasks(snapshot.Timer.CalendarTasks);
            success &= await SetDriveSettings(snapshot, success);
            success &= await SetMowerSettings(snapshot, pinCode, hasHeadlights, hasCuttingHeight);
            return success;
        }

        private async Task<bool> SetMowerSettings(SnapshotModel snapshot, ushort pinCode, bool hasHeadlights, bool hasCuttingHeight) {
            // Eco mode is turned on only when the snapshot mode equals 1. A missing or different
            // value sends false, which switches eco mode off rather than leaving it alone.
            // Security settings are written only with a non-zero pinCode, and cutting height and
            // headlights only when their flags are set.
            var success = await SetEcoMode(snapshot.SystemSettings?.EcoMode?.Mode == 1);
            success &= await SetSecuritySettings(snapshot.SystemSettings?.SecuritySettings, pinCode);
            if (hasCuttingHeight) {
                success &= await SetCuttingHeight(snapshot.SystemSettings?.CuttingHeight?.CurrentHeight);
            }
            if (hasHeadlights) {
                success &= await SetHeadlightSettings(snapshot.SystemSettings?.HeadlightSettings);
            }
            success &= await SetGeofenceRadius(snapshot.SystemSettings?.GeofenceSensitivity?.ProtectionAreaRadiusM);
            success &= await SetMowerHouse(snapshot.DrivingSettings?.ChargingStationSettings?.MowerHouseInstalled);
            return success;
        }

        /// <summary>
        /// Picks the checksum source for each clone type. CurrentSite and MowerApi fall through to
        /// the error log and null when they fail. Sites returns its own result directly, with its
        /// own logging. Any other type also ends in the log and null.
        /// </summary>
        private async Task<byte[]> GetChecksumAsync(MowerCloneFileType mowerCloneFileType, CancellationToken cancellationToken) {
            switch (mowerCloneFileType) {
                case MowerCloneFileType.CurrentSite:
                    var currentSite = await GetCurrentSiteChecksumAsync(cancellationToken);
                    if (currentSite is not null) return currentSite;
                    break;
                case MowerCloneFileType.Sites:
                    return await GetMinimalChecksumForSitesAsync(cancellationToken);
                case MowerCloneFileType.MowerApi:
                    var result = await SendHelper.NativeAttributesHandler.GetChecksumAsync("MowerApi", cancellationToken, timeoutMs: CloneChecksumTimeout);
                    if (result.Success) return result.ToByteArray();
                    break;
            }

            _logger.Error($"Failed to get checksum for MowerClone type: {mowerCloneFileType}");
            return null;
        }

        private async Task<byte[]> GetMinimalChecksumForSitesAsync(CancellationToken cancellationToken) {
            // Combines three filter checksums with XOR, so their order does not matter but two
            // equal checksums cancel each other: 5 ^ 3 = 6, and 6 ^ 6 = 0. A single failed filter
            // discards the whole result and returns null. The result is the four bytes of the uint
            // in the machine's byte order.
            string[] fileTypeFiltersForSites = { "Calendar/Tasks", "SiteMap/SiteMap", "Missions/Name" };
            uint combinedChecksum = 0;
            foreach (var filter in fileTypeFiltersForSites) {
                var response = await SendHelper.NativeAttributesHandler.GetChecksumAsync(filter, cancellationToken, CloneChecksumTimeout);
                if (!response.Success) {
                    _logger.Error($"Failed to get checksum for filter: {filter}, for type: {MowerCloneFileType.Sites}");
                    return null;
                }
                _logger.Debug($"{filter}: {response.Checksum}");
                combinedChecksum ^= response.Checksum;
            }
            _logger.Info($"Combined checksum for {MowerCloneFileType.Sites}: {combinedChecksum}");
            return BitConverter.GetBytes(combinedChecksum);
        }

        /// <summary>
        /// A missing width returns false and therefore counts as a failure in SetDriveSettings.
        /// </summary>
        private async Task<bool> SetCorridorWidth(int? corridorWidth) {
            if (!corridorWidth.HasValue) return false;
            var success = await TryExecuteCommand($"FollowWire.SetBoundaryCorridor(max:{corridorWidth})");
            if (!success) _logger.Error("Unable to set corridor width.");
            return success;
        }

        /// <summary>
        /// Tries the native-attribute raw checksum first and, if that fails, an ExecFunction call
        /// with fixed ids on MainNode. The fallback reply is read as a hex checksum string when
        /// present, and otherwise as a decimal crc32 turned into four bytes. uint.Parse throws on
        /// text it cannot parse, and both public callers catch that.
        /// </summary>
        private async Task<byte[]> GetCurrentSiteChecksumAsync(CancellationToken cancellationToken) {
            var response = await SendHelper.NativeAttributesHandler.GetRawChecksumAsync("SiteManager/CurrentSite", cancellationToken, CloneChecksumTimeout);

            if (response.Success) return BitConverter.GetBytes(response.Checksum);

            var fallbackResponse = await SendHelper.ExecFunction("NativeAttributes.GetRawChecksum(familyId:5900, attributeId:100, transactionId:10)", MainNode, CloneChecksumTimeout);
            if (fallbackResponse.Failed) return null;

            if (fallbackResponse.TryGetValue("checksum", out var checksumValue)) return JalveLor.Extensions.HexStringToBytes(checksumValue.DescriptiveValue);
            if (fallbackResponse.TryGetValue("crc32", out var crcValue)) return BitConverter.GetBytes(uint.Parse(crcValue.Value));

            return null;
        }

        /// <summary>
        /// A null value means the snapshot has no such setting; it counts as success and nothing is
        /// sent. SetGeofenceRadius and SetCuttingHeight follow the same rule.
        /// </summary>
        private async Task<bool> SetMowerHouse(bool? mowerHouseInstalled) {
            if (!mowerHouseInstalled.HasValue) return true;
            var success = await TryExecuteCommand($"ChargingStation.SetMowerHouseInstalled(mowerHouseInstalled:{mowerHouseInstalled})");
            if (!success) _logger.Error("Unable to set mower house.");
            return success;
        }

        private async Task<bool> SetGeofenceRadius(int? geofenceSensitivity) {
            if (!geofenceSensitivity.HasValue) return true;
            var success = await TryExecuteCommand($"GeoFence.SetRadius(radius:{geofenceSensitivity})");
            if (!success) _logger.Error("Unable to set geofence radius.");
            return success;
        }

        /// <summary>
        /// Scheme and error indication go out as two commands, and both are attempted even when the
        /// first fails. One error is logged if either fails.
        /// </summary>
        private async Task<bool> SetHeadlightSettings(HeadlightSettings headlightSettings) {
            if (headlightSettings == null) return true;
            var success = await TryExecuteCommand($"Headlights.SetScheme(scheme:{headlightSettings.Scheme})");
            success &= await TryExecuteCommand($"Headlights.SetErrorIndicationEnabled(errorIndicationEnabled:{headlightSettings.ErrorIndicationEnabled.ToMessageValue()})");
            if (!success) _logger.Error("Unable to set headlight settings.");
            return success;
        }

        /// <summary>
        /// Skips when there are no security settings or pinCode is 0, which is the
        /// TransferMowerSettings default, so without a PIN the security values are never written.
        /// </summary>
        private async Task<bool> SetSecuritySettings(SecuritySettings securitySettings, uint pinCode) {
            if (securitySettings == null || pinCode == 0) return true;
            var success = await TryExecuteCommand($"G3StyleIrsSystemSetting.SetSecuritySettings(currentPIN1:{pinCode}, alarmTime:{securitySettings.AlarmTime}, timeLockInterval:{securitySettings.TimeLockInterval}, securityFunctions:{securitySettings.SecurityFunctions})");
            if (!success) _logger.Error("Unable to set security settings.");
            return success;
        }

        private async Task<bool> SetCuttingHeight(int? cuttingHeight) {
            if (!cuttingHeight.HasValue) return true;
            var success = await TryExecuteCommand($"CuttingHeight.SetHeight(height:{cuttingHeight})");
            if (!success) _logger.Error("Unable to set cutting height.");
            return success;
        }

        /// <summary>
        /// Starts from the calendar result, so a calendar failure also makes this return false, and
        /// all four setters run regardless. If DrivingSettings is null the whole corridor chain is
        /// null, but when DrivingSettings is present CorridorSettings must be present too.
        /// </summary>
        private async Task<bool> SetDriveSettings(SnapshotModel snapshot, bool success) {
            success &= await SetCorridorWidth(snapshot.DrivingSettings?.CorridorSettings.BoundaryCorridorWidth);
            success &= await SetFollowWireIn(snapshot.DrivingSettings?.FollowWireIn);
            success &= await SetReverseDistance(snapshot.DrivingSettings?.ExitAngles);
            success &= await SetDrivePastWire(snapshot.DrivingSettings?.AdvancedDriveSettings);
            return success;
        }

        private async Task<bool> SetGpsNavigationEnabled(GpsSettings gpsSettings) {
            if (gpsSettings == null) return true;
            if (!await TryExecuteCommand($"GpsNavigation.SetAvailable(available:True)")) return true;
            return await TryExecuteCommand($"GpsNavigation.SetEnabled(enabled:{gpsSettings.GpsNavigationEnabled.ToMessageValue()})");
        }

        private async Task<bool> SetDrivePastWire(AdvancedDriveSettings advancedSettings) {
            if (advancedSettings == null) return true;
            var success = await TryExecuteCommand($"DrivingSettings.SetDrivePastWire(distance:{advancedSettings.DrivePastWire})");
            if (!success) _logger.Error("Unable to set drive past wire.");
            return success;
        }

        private async Task<bool> SetReverseDistance(ExitAngles drivingSettingsExitAngles) {
            if (drivingSettingsExitAngles == null) return true;
            var success = await TryExecuteCommand($"LeaveChargingStation.SetReversingDistance(distance:{drivingSettingsExitAngles.ReversingDistance})");
            if (!success) _logger.Error("Unable to set reverse distance.");
            return success;
        }

        /// <summary>
        /// Writes one command per entry, in order, and stops at the first failure, so earlier
        /// entries stay applied. An empty sequence succeeds.
        /// </summary>
        private async Task<bool> SetFollowWireIn(IEnumerable<FollowWireIn> followWires) {
            if (followWires == null) return true;
            foreach (var followWire in followWires) {
                if (!await TryExecuteCommand($"G3StyleIrsDrivingSettings.SetFollowWireIn(loopWire:{followWire.LoopWire}, delayTime:{followWire.DelayTime}, followWireInEnable:{followWire.FollowWireInEnable})")) {
                    _logger.Error($"Unable to set follow wire in for {followWire.LoopWire}.");
                    return false;
                }
            }
            return true;
        }

        private async Task<bool> SetFollowWireOut(IEnumerable<FollowWireOut> followWires) {
            if (followWires == null) return true;
            foreach (var followWire in followWires) {
                if (!await TryExecuteCommand($"G3StyleIrsDrivingSettings.SetFollowWireOut(startPositionId:{followWire.StartPositionId}, loopWire:{followWire.LoopWire}, runningDistance:{followWire.RunningDistance}, proportion:{followWire.Proportion}, startPositionEnable:{followWire.StartPositionEnable}, passageCuttingEnable:{followWire.StartPositionEnable})")) {
                    _logger.Error($"Unable to set follow wire out for {followWire.LoopWire}.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Shared rule for optional settings: a command the mower cannot run counts as success and
        /// is not sent. Otherwise it is sent with a null node, and the result is true unless the
        /// response failed.
        /// </summary>
        private async Task<bool> TryExecuteCommand(string command) {
            if (!SendHelper.CanExecuteCommand(command)) {
                return true;
            }
            var result = await SendHelper.ExecFunction(command, null);
            return !result.Failed;
        }

        /// <summary>
        /// Polls both sensors about once a second until both are above the limit (true), the
        /// deadline passes (false) or cancellation is seen at the top of the loop (false). The
        /// deadline is checked before each read, so no read starts after it. Cancelling during the
        /// delay makes Task.Delay throw instead of returning.
        /// </summary>
        private async Task<bool> IsLoopSensorSignalOk(int signalQualityLowerLimit, uint timeoutMs, ILoopSensor loopSensor1, ILoopSensor loopSensor2, CancellationToken cancellationToken) {
            var timeoutAt = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!cancellationToken.IsCancellationRequested) {
                if (DateTime.Now > timeoutAt) return false;
                var signalQualityLoopSensor1 = await loopSensor1.GetSignalQuality();
                var signalQualityLoopSensor2 = await loopSensor2.GetSignalQuality();
                if (signalQualityLoopSensor1 != null && signalQualityLoopSensor2 != null) {
                    if (signalQualityLoopSensor1 > signalQualityLowerLimit && signalQualityLoopSensor2 > signalQualityLowerLimit) {
                        return true; // RF loop signals are still ok, the ChargingStation has been paired.
                    }
                }
                // 1 sec update time - 3 sec timeout
                await Task.Delay(1000, cancellationToken);
            }
            return false;
        }

        /// <summary>
        /// Always reports Available; readiness does not depend on any reply from the mower.
        /// </summary>
        public Task<ReadyState> GetReadyState() {
            return Task.FromResult(ReadyState.Available);
        }

        /// <summary>
        /// Writes time zone, UTC offset and automatic sync in that order and stops at the first
        /// failure, so earlier values stay written. Each step counts as success when the mower
        /// cannot run it, and the bool is sent as True or False.
        /// </summary>
        public async Task<bool> SetTimeZone(string timeZoneInTzFormat, int utcOffsetInSeconds, bool automaticTimeSyncEnabled) {
            var result = await TryExecuteCommand(string.Format(SetTimeZoneMessage, timeZoneInTzFormat));
            if (!result) return false;
            result = await TryExecuteCommand(string.Format(SetOffsetMessage, utcOffsetInSeconds));
            if (!result) return false;
            return await TryExecuteCommand(string.Format(SetAutomaticTimeSyncMessage, automaticTimeSyncEnabled));
        }

        public Task<bool> SetTimeZoneExists() {
            // nameof(SetTimeZone) gives the text SetTimeZone, which is the Clock function name
            // looked up on MainNode.
            return Task.FromResult(SendHelper.CommandExists("Clock", nameof(SetTimeZone), MainNode));
        }

        public async Task<string> GetTimeZone() {
            return await SendHelper.Get<string>(GetTimezoneMessage, TimeZoneValue, MainNode);
        }

        public async Task<bool?> GetAutomaticTimeSyncEnabled() {
            return await SendHelper.Get<bool?>(GetAutomaticTimeSyncMessage, AutomaticTimeSyncValue, MainNode);
        }

        /// <summary>
        /// Walks every clone file type and collects a checksum for each one. An exception for one
        /// type is logged and that type is left out of the list. Cancellation is checked only
        /// between types and is raised as JalveLorTaskCanceledException, not as the framework's
        /// cancellation exception.
        /// </summary>
        public async Task<IEnumerable<CloneFileChecksum>> GetCloneFileChecksums(CancellationToken? optionalCancellationToken = null) {
            var output = new List<CloneFileChecksum>();
            var cancellationToken = optionalCancellationToken ?? CancellationToken.None;
            foreach (var mowerCloneFileType in GetAll()) {
                if (cancellationToken.IsCancellationRequested) {
                    throw new JalveLorTaskCanceledException("A task was cancelled");
                }

                try {
                    // A type whose lookup returns null is still added, with a null Checksum; only
                    // a thrown exception leaves a type out.
                    var checksum = new CloneFileChecksum { FileType = mowerCloneFileType, Checksum = await GetChecksumAsync(mowerCloneFileType, cancellationToken) };
                    output.Add(checksum);
                } catch (Exception e) {
                    _logger.Error($"Error occurred while handling {nameof(MowerCloneFileType)}: {mowerCloneFileType}");
                    _logger.Error(e);
                }
            }

            return output;
        }

        /// <summary>
        /// Returns null only when an exception is thrown. An ordinary failure yields an entry whose
        /// Checksum is null.
        /// </summary>
        public async Task<CloneFileChecksum> GetCloneFileChecksumAsync(MowerCloneFileType fileType, CancellationToken? optionalCancellationToken = null) {
            var cancellationToken = optionalCancellationToken ?? CancellationToken.None;
            try {
                return new CloneFileChecksum { FileType = fileType, Checksum = await GetChecksumAsync(fileType, cancellationToken) };
            } catch (Exception e) {
                _logger.Error($"Error occurred while handling {nameof(MowerCloneFileType)}: {fileType}");
                _logger.Error(e);
            }

            return null;
        }

        /// <summary>
        /// CurrentSite tries the raw native attribute and falls back to a SendHelper workaround,
        /// returning whatever that gives. Sites and MowerApi share one path: Sites reads
        /// SiteManager/Sites as CBOR bytes, MowerApi reads MowerApi without that flag, and a
        /// failure logs the error and returns null.
        /// </summary>
        public async Task<byte[]> GetCloneFileData(MowerCloneFileType fileType) {
            switch (fileType) {
                case MowerCloneFileType.CurrentSite:
                    var currentSiteResult = await SendHelper.NativeAttributesHandler.GetRawAsync("SiteManager/CurrentSite");

                    if (currentSiteResult.Success) return currentSiteResult.Data;

                    return await SendHelper.GetMowerCloneFileDataWorkaroundAsync();
                case MowerCloneFileType.Sites:
                case MowerCloneFileType.MowerApi:
                    var filterMask = fileType == MowerCloneFileType.MowerApi ? "MowerApi" : "SiteManager/Sites";
                    var result = await SendHelper.NativeAttributesHandler.GetAsBinaryAsync(filterMask, isCborBytes: fileType != MowerCloneFileType.MowerApi);

                    if (result.Success) return result.Data;
                    _logger.Error($"Failed {nameof(GetCloneFileData)} for {fileType}: {result.Error}");
                    return null;
            }

            throw new ArgumentException($"Parameter {nameof(fileType)} had unsupported value {fileType}", nameof(fileType));
        }

        /// <summary>
        /// CurrentSite tries a raw native-attribute write first and then a workaround. Sites and
        /// MowerApi are written with SetApply. Unsupported types throw JalveLorArgumentException,
        /// whereas GetCloneFileData throws ArgumentException for the same case.
        /// </summary>
        public async Task<bool> SetCloneFileData(MowerCloneFileType fileType, byte[] fileData) {
            // The raw CurrentSite write falls back to the workaround only when its result reports
            // failure. For MowerApi and Sites no filter is passed: the bytes are written as CBOR,
            // and the file type appears only in the log.
            switch (fileType) {
                case MowerCloneFileType.CurrentSite:
                    var siteNativeAttributeResult = await SendHelper.NativeAttributesHandler.SetRawAsync("SiteManager/CurrentSite", fileData, CancellationToken.None, CloneChecksumTimeout, false, 230, 60_000);
                    if (siteNativeAttributeResult.Success) return true;
                    siteNativeAttributeResult = await SendHelper.SetCurrentSiteCloneFileWorkaroundAsync(fileData);
                    if (!siteNativeAttributeResult.Success) _logger.Error($"Failed setting mower clone data for {fileType}, {siteNativeAttributeResult.Error}");
                    return siteNativeAttributeResult.Success;
                case MowerCloneFileType.MowerApi:
                case MowerCloneFileType.Sites:
                    var nativeAttributeResult = await SendHelper.NativeAttributesHandler.SetCborBytesAsync(fileData, setMethod: NativeAttributesSetMethod.SetApply);
                    if (!nativeAttributeResult.Success) _logger.Error($"Failed setting mower clone data for {fileType}, {nativeAttributeResult.Error}");
                    return nativeAttributeResult.Success;
            }

            throw new JalveLorArgumentException($"{nameof(fileType)} had an unsupported value {fileType}", nameof(fileType));
        }
    }
}
