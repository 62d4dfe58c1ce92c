/*
 * Implements the mower settings component by building text commands such as
 * "SystemSettings.SetEcoMode(ecoMode:1)" and sending them through the shared SendHelper, turning
 * each response's Failed flag into a bool. Reads go either straight through SendHelper helpers or
 * through the base class's GetPropertyValue, which is given a cached property name, a query
 * message and a response key. RenewCache refreshes the nullable CacheInclude properties by calling
 * the getters with cached false or by writing them from one query each. TransferMowerSettings
 * replays a SnapshotModel onto the mower in three stages (time table, drive settings, system
 * settings), and most private setters treat a missing snapshot section as success and send
 * nothing. The pairing and period-time methods poll the LoopSensor once a second until signal
 * quality exceeds 99 or a timeout passes.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.Models.Snapshot;
using JalveLor.Robotics.Models.Snapshot.Comboard;
using JalveLor.Robotics.Models.Snapshot.DriveSettings;
using JalveLor.Robotics.Models.Snapshot.GPS;
using JalveLor.Robotics.Models.Snapshot.MMI;
using JalveLor.Robotics.Models.Snapshot.Settings;
using JalveLor.Robotics.Models.Snapshot.Timer;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.Robotics.MowerInterface.TimeTable;
using GeofenceSensitivity = JalveLor.Robotics.Models.Snapshot.GPS.GeofenceSensitivity;

namespace JalveLor.Robotics.MowerInterface.G3
{
    /// <summary>
    /// Represents the mower settings.
    /// </summary>
    public class MowerSettings : ComponentBase, IMowerSettings, IComponentReady
    {
        private readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Query commands are sent exactly as written here, and their responses are read with the
        /// keys held in the *Value constants further down.
        /// </summary>
        private const string EcoModeMessage = "SystemSettings.GetEcoMode()";
        private const string TimeTableMessage = "Timer.GetTimeTable()";
        private const string DateMessage = "SystemSettings.GetDate()";
        private const string TimeMessage = "SystemSettings.GetTime()";

        private const string FactoryResetMessage = "MowerCommands.FactoryResetAllUser()";
        private const string RemoveAllSeltedorConnectPairingsMessage = "SeltedorConnect.RemoveAllPairings()";
        /// <summary>
        /// Templates with {0}, {1} or {2} placeholders are filled with string.Format, so the
        /// caller's values appear in decimal in the command text. NewStartupSequence puts the
        /// caller's PIN into currentPIN1.
        /// </summary>
        private const string NewStartupSequenceMessage = "SystemSettings.EnterNewStartupSequence(currentPIN1: {0})";

        /// <summary>
        /// This pairing command is sent with its arguments exactly as written. Unlike
        /// SetPeriodTimeMessage, it has isTemporary set to 1.
        /// </summary>
        private const string TemporaryPairingMessage = "SystemSettings.SetLoopPeriodTime(loopPeriodTime:0xFFFF, isTemporary:1)";
        private const string SetPeriodTimeMessage = "SystemSettings.SetLoopPeriodTime(loopPeriodTime: {0}, isTemporary: 0)";
        private const string GetPeriodTimeMessage = "SystemSettings.GetLoopPeriodTime()";
        private const string SetOverrideMowMessage = "Planner.SetOverrideMow(duration:{0})";
        private const string GetFeatureConfigVersionMessage = "System.GetFeatureConfigType()";
        private const string SetFeatureConfigVersionMessage = "System.SetFeatureConfigType(group:{0}, type:{1}, variant:{2})";
        private const string GetFeatureConfigVersionStringMessage = "System.GetFeatureConfigVerionString()";
        /// <summary>
        /// The value is wrapped in double quotes inside the command. For that reason
        /// SetFeatureConfigVersionString removes any quotes from its input before formatting.
        /// </summary>
        private const string SetFeatureConfigVersionStringMessage = "System.SetFeatureConfigVerionString(configVersion:\"{0}\")";

        private const string SetHeatSupervisionMessage = "HeatDetector.SetUnderCurrentTestEnabled(enabled:{0})";
        private const string GetHeatSupervisionMessage = "HeatDetector.GetUnderCurrentTestEnabled()";
        private const string SetPsuNominalCurrentMessage = "HeatDetector.SetPSUNominalCurrent(nominalCurrent:{0})";
        private const string GetPSUNominalCurrentMessage = "HeatDetector.GetPSUNominalCurrent()";
        private const string ResetPSUNominalCurrentMessage = "HeatDetector.SetDefaultPSUNominalCurrent()";

        /// <summary>
        /// These are the response keys used to pick fields out of a query's response dictionary.
        /// DayValue is the key "date", which matches the date: argument that SetDateTime sends.
        /// </summary>
        private const string NominalCurrentValue = "nominalCurrent";
        private const string EcoModeValue = "ecoMode";
        private const string YearValue = "year";
        private const string MonthValue = "month";
        private const string DayValue = "date";
        private const string HourValue = "hour";
        private const string MinuteValue = "minute";
        private const string SecondValue = "second";
        private const string DateFormatValue = "dateTimeFormat";
        private const string PeriodTimeValue = "loopPeriodTime";
        private const string ConfigGroupValue = "group";
        private const string ConfigTypeValue = "type";
        private const string ConfigVariantValue = "variant";
        private const string ConfigVersionValue = "configVersion";
        /// <summary>
        /// The same key, "enabled", is also what GetAutoPassageHandlingEnabled reads from its own
        /// query.
        /// </summary>
        private const string HeatSupervisionEnabledValue = "enabled";

        /// <summary>
        /// The cache settings are kept here as well as in the base class so that each CorridorItem
        /// built by GetCorridorItem gets the same caching behaviour as this component.
        /// </summary>
        private readonly bool _cacheEnabled;
        private readonly TimeSpan _cacheExpiresAfter;
        /// <summary>
        /// This is bound to mowerInfo.GetMowerState when the object is constructed. GetReadyState
        /// invokes it on every call, and no mower state is stored in this class.
        /// </summary>
        private readonly Func<Task<MowerState>> _mowerStateFunc;
        /// <summary>
        /// The loop sensor supplies the signal quality that the pairing loop and the period-time
        /// loop poll.
        /// </summary>
        private readonly LoopSensor _loopSensor;
        /// <summary>
        /// Holds one CorridorItem per index. GetCorridorItem creates each one on first request, and
        /// nothing in this class ever removes them.
        /// </summary>
        private readonly List<CorridorItem> _corridorItems = new();

        /// <summary>
        /// Only the GetMowerState method of mowerInfo is kept. The cache flag and the expiry go to
        /// the base constructor and are also stored here for the corridor items.
        /// </summary>
        public MowerSettings(LoopSensor loopSensor, IMowerInfo mowerInfo, SendHelper sendHelper, bool cacheEnabled, TimeSpan expiresAfter) 
            : base(sendHelper, cacheEnabled, expiresAfter)
        {
            _loopSensor = loopSensor;
            _mowerStateFunc = mowerInfo.GetMowerState;
            _cacheEnabled = cacheEnabled;
            _cacheExpiresAfter = expiresAfter;
        }

        /// <summary>
        /// These cached values back the getters, and each is nullable so that a key missing from a
        /// response can be held as null. The Renew* methods and GetFeatureConfigVersion write to
        /// them directly, while the getters pass their names to GetPropertyValue.
        /// </summary>
        [CacheInclude] protected byte? EcoModeEnabled { get; set; }

        [CacheInclude] protected ushort? Year { get; set; }
        
        [CacheInclude] protected byte? Month { get; set; }
        
        [CacheInclude] protected byte? Day { get; set; }
        
        [CacheInclude] protected byte? Hour { get; set; }
        
        [CacheInclude] protected byte? Minute { get; set; }
        
        [CacheInclude] protected byte? Second { get; set; }
        
        /// <summary>
        /// DateFormat is filled from the date query's dateTimeFormat key and is null when that key
        /// is absent.
        /// </summary>
        [CacheInclude] protected string DateFormat { get; set; }
        
        [CacheInclude] protected ushort? PeriodTime { get; set; }
        
        [CacheInclude] protected ushort? ConfigGroup { get; set; }
        
        [CacheInclude] protected ushort? ConfigType { get; set; }
        
        [CacheInclude] protected ushort? ConfigVariant { get; set; }
        
        [CacheInclude] protected string ConfigVersion { get; set; }
        
        [CacheInclude] protected bool? HeatSupervisionEnabled { get; set; }
        
        /// <inheritdoc />
        public async Task<bool> FactoryReset()
        {
            // Factory reset passes an explicit timeout of 10000 to ExecFunction. Most other
            // commands in this class pass no timeout and so use the helper's default parameter.
            var timeout = 10000;

            // As with nearly every command here, success is just the negation of response.Failed,
            // and no values in the response are inspected.
            var response = await SendHelper.ExecFunction(FactoryResetMessage, null, timeout);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool> RemoveAllSeltedorConnectPairings()
        {
            var response = await SendHelper.ExecFunction(RemoveAllSeltedorConnectPairingsMessage);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool> NewStartupSequence(ushort pinCode)
        {
            // The PIN is written in decimal as the currentPIN1 argument, and the call uses the
            // same explicit 10000 timeout as FactoryReset.
            var timeout = 10000;

            var response =
                await SendHelper.ExecFunction(string.Format(NewStartupSequenceMessage, pinCode), null, timeout);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool?> GetEcoMode(bool cached = true)
        {
            // Eco mode is held as a byte. Only 1 maps to true, and any other value, for example 0
            // or 2, maps to false. A missing value gives null rather than false, so callers can
            // tell "unknown" apart from "off".
            var ecoModeEnabled =
                (byte?)await GetPropertyValue(nameof(EcoModeEnabled), EcoModeMessage, EcoModeValue, null, cached);

            return ecoModeEnabled.HasValue ? ecoModeEnabled.Value == 1 : null;
        }

        /// <inheritdoc />
        public async Task<bool> SetEcoMode(bool enabled)
        {
            // The ecoMode argument is sent as 1 or 0. A failure is logged before false is
            // returned, which TransferMowerSettings relies on for its error trail.
            var value = enabled ? 1 : 0;

            var response = await SendHelper.ExecFunction($"SystemSettings.SetEcoMode(ecoMode:{value})");
            if (response.Failed)
            {
                _logger.Error("Unable to set eco mode.");
            }

            return !response.Failed;
        }

        /// <inheritdoc />
        public ICorridorItem GetCorridorItem(byte index, bool cached = true)
        {
            // An item already created for this index is returned as it is, so repeated calls share
            // one object and its cached state.
            var existingItem = _corridorItems.SingleOrDefault(i => i.Index == index);
            if (existingItem != null)
            {
                return existingItem;
            }

            // The new item shares this component's SendHelper and cache settings. Items are only
            // added when none with the same index exists, so the Single lookup below always finds
            // exactly one.
            _corridorItems.Add(new CorridorItem(index, SendHelper, _cacheEnabled, _cacheExpiresAfter));

            return _corridorItems.Single(i => i.Index == index);
        }

        /// <inheritdoc />
        public async Task<DateTime?> GetDateTime(bool cached = true)
        {
            // Six values are read in turn: year, month and day from the date query, then hour,
            // minute and second from the time query. The first null ends the method with null, so
            // a partial date is never returned.
            var year =
                (ushort?)await GetPropertyValue(nameof(Year), DateMessage, YearValue, null, cached);

            if (year == null)
            {
                return null;
            }

            var month =
                (byte?)await GetPropertyValue(nameof(Month), DateMessage, MonthValue, null, cached);

            if (month == null)
            {
                return null;
            }

            var day =
                (byte?)await GetPropertyValue(nameof(Day), DateMessage, DayValue, null, cached);

            if (day == null)
            {
                return null;
            }

            var hour =
                (byte?)await GetPropertyValue(nameof(Hour), TimeMessage, HourValue, null, cached);

            if (hour == null)
            {
                return null;
            }

            var minute =
                (byte?)await GetPropertyValue(nameof(Minute), TimeMessage, MinuteValue, null, cached);

            if (minute == null)
            {
                return null;
            }

            var second =
                (byte?)await GetPropertyValue(nameof(Second), TimeMessage, SecondValue, null, cached);

            if (second == null)
            {
                return null;
            }

            // The DateTime constructor throws ArgumentOutOfRangeException if the mower reports an
            // impossible combination, for example month 0 or 31 February. The result has
            // DateTimeKind.Unspecified.
            return new DateTime(year.Value, month.Value, day.Value, hour.Value, minute.Value, second.Value);
        }

        /// <inheritdoc />
        public async Task<string> GetDateTimeFormat(bool cached = true)
        {
            // The format comes from the same date query as the year, month and day, under the key
            // dateTimeFormat.
            return (string)await GetPropertyValue(
                nameof(DateFormat),
                DateMessage,
                DateFormatValue,
                null,
                cached);
        }

        /// <inheritdoc />
        public async Task<bool> SetDateTime(DateTime time)
        {
            // The current format is read first, using the cache by default, and is sent back with
            // the new date because the SetDate command carries it. When no format is known,
            // nothing is sent and false is returned.
            var format = await GetDateTimeFormat();
            if (string.IsNullOrEmpty(format))
            {
                return false;
            }

            // The date is sent before the time. If the date command fails, the time is never sent.
            // If only the time command fails, the new date remains on the mower and false is
            // returned.
            var dateResponse =
                await SendHelper.ExecFunction(
                    $"SystemSettings.SetDate(year:{time.Year}, month:{time.Month}, date:{time.Day}, dateTimeFormat:{format})");
            if (dateResponse.Failed)
            {
                return false;
            }

            var timeResponse =
                await SendHelper.ExecFunction($"SystemSettings.SetTime(hour:{time.Hour}, minute:{time.Minute}, second:{time.Second})");

            return !timeResponse.Failed;
        }

        /// <inheritdoc />
        public async Task<bool> SetCorridorItem(byte loopWire, sbyte minDistanceToWire, sbyte maxDistanceToWire, WireInGuideState wireInGuideState, bool autoDistanceEnabled)
        {
            // TranslateWireInGuideState maps the enum to 0, 1 or 2 and throws for Unknown or
            // undefined values before anything is sent. The bool is sent as 1 or 0, giving for
            // example autoDistanceEnable:1.
            var wireInGuideCorridor = TranslateWireInGuideState(wireInGuideState);
            var autoDistanceEnable = autoDistanceEnabled ? 1 : 0;
            var message =
                $"DrivingSettings.SetCorridor(loopWire:{loopWire}, minDistToWire:{minDistanceToWire}, maxDistToWire:{maxDistanceToWire}, wireInGuideCorridor:{wireInGuideCorridor}, autoDistanceEnable:{autoDistanceEnable})";

            var response = await SendHelper.ExecFunction(message);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<List<CalendarTask>> GetCalendarTasks()
        {
            // A failed query yields an empty list, so callers cannot tell a failure apart from a
            // mower with no tasks. A successful response is treated as a key-to-value dictionary
            // and handed to TimeTableTranslator.
            var response = await SendHelper.ExecFunction(TimeTableMessage);

            return response.Failed
                ? new List<CalendarTask>()
                : TimeTableTranslator.TranslateTimeTableToCalenderTasks((IDictionary<string, ResponseValue>)response);
        }

        /// <inheritdoc />
        public async Task<bool> SetCalendarTasks(List<CalendarTask> calendarTasks)
        {
            // The whole table goes out as one command that carries all fourteen slots. A failure
            // is not logged here, unlike the snapshot path in SetTimeTable.
            var response = await SendHelper.ExecFunction(GetTimeTableSetMessage(calendarTasks));

            return !response.Failed;
        }

        /// <summary>
        /// The tasks are converted with TimeTableTranslator, and every field of the result is
        /// spelled out. There are fourteen slots numbered 0 to 13, each with start and stop
        /// minutes, days and modes, giving 84 arguments in all. Argument names match the property
        /// names, and values use default interpolation formatting.
        /// </summary>
        private string GetTimeTableSetMessage(List<CalendarTask> calendarTasks)
        {
            var timeTable =
                TimeTableTranslator.TranslateCalenderTasksToTimeTable(calendarTasks);

            var setMessage = "Timer.SetTimeTable(" +
                             $"Starttimerminutes0:{timeTable.Starttimerminutes0}, " +
                             $"Starttimerdays0:{timeTable.Starttimerdays0}, " +
                             $"Starttimermodes0:{timeTable.Starttimermodes0}, " +
                             $"Stoptimerminutes0:{timeTable.Stoptimerminutes0}, " +
                             $"Stoptimerdays0:{timeTable.Stoptimerdays0}, " +
                             $"Stoptimermodes0:{timeTable.Stoptimermodes0}, " +
                             $"Starttimerminutes1:{timeTable.Starttimerminutes1}, " +
                             $"Starttimerdays1:{timeTable.Starttimerdays1}, " +
                             $"Starttimermodes1:{timeTable.Starttimermodes1}, " +
                             $"Stoptimerminutes1:{timeTable.Stoptimerminutes1}, " +
                             $"Stoptimerdays1:{timeTable.Stoptimerdays1}, " +
                             $"Stoptimermodes1:{timeTable.Stoptimermodes1}, " +
                             $"Starttimerminutes2:{timeTable.Starttimerminutes2}, " +
                             $"Starttimerdays2:{timeTable.Starttimerdays2}, " +
                             $"Starttimermodes2:{timeTable.Starttimermodes2}, " +
                             $"Stoptimerminutes2:{timeTable.Stoptimerminutes2}, " +
                             $"Stoptimerdays2:{timeTable.Stoptimerdays2}, " +
                             $"Stoptimermodes2:{timeTable.Stoptimermodes2}, " +
                             $"Starttimerminutes3:{timeTable.Starttimerminutes3}, " +
                             $"Starttimerdays3:{timeTable.Starttimerdays3}, " +
                             $"Starttimermodes3:{timeTable.Starttimermodes3}, " +
                             $"Stoptimerminutes3:{timeTable.Stoptimerminutes3}, " +
                             $"Stoptimerdays3:{timeTable.Stoptimerdays3}, " +
                             $"Stoptimermodes3:{timeTable.Stoptimermodes3}, " +
                             $"Starttimerminutes4:{timeTable.Starttimerminutes4}, " +
                             $"Starttimerdays4:{timeTable.Starttimerdays4}, " +
                             $"Starttimermodes4:{timeTable.Starttimermodes4}, " +
                             $"Stoptimerminutes4:{timeTable.Stoptimerminutes4}, " +
                             $"Stoptimerdays4:{timeTable.Stoptimerdays4}, " +
                             $"Stoptimermodes4:{timeTable.Stoptimermodes4}, " +
                             $"Starttimerminutes5:{timeTable.Starttimerminutes5}, " +
                             $"Starttimerdays5:{timeTable.Starttimerdays5}, " +
                             $"Starttimermodes5:{timeTable.Starttimermodes5}, " +
                             $"Stoptimerminutes5:{timeTable.Stoptimerminutes5}, " +
                             $"Stoptimerdays5:{timeTable.Stoptimerdays5}, " +
                             $"Stoptimermodes5:{timeTable.Stoptimermodes5}, " +
                             $"Starttimerminutes6:{timeTable.Starttimerminutes6}, " +
                             $"Starttimerdays6:{timeTable.Starttimerdays6}, " +
                             $"Starttimermodes6:{timeTable.Starttimermodes6}, " +
                             $"Stoptimerminutes6:{timeTable.Stoptimerminutes6}, " +
                             $"Stoptimerdays6:{timeTable.Stoptimerdays6}, " +
                             $"Stoptimermodes6:{timeTable.Stoptimermodes6}, " +
                             $"Starttimerminutes7:{timeTable.Starttimerminutes7}, " +
                             $"Starttimerdays7:{timeTable.Starttimerdays7}, " +
                             $"Starttimermodes7:{timeTable.Starttimermodes7}, " +
                             $"Stoptimerminutes7:{timeTable.Stoptimerminutes7}, " +
                             $"Stoptimerdays7:{timeTable.Stoptimerdays7}, " +
                             $"Stoptimermodes7:{timeTable.Stoptimermodes7}, " +
                             $"Starttimerminutes8:{timeTable.Starttimerminutes8}, " +
                             $"Starttimerdays8:{timeTable.Starttimerdays8}, " +
                             $"Starttimermodes8:{timeTable.Starttimermodes8}, " +
                             $"Stoptimerminutes8:{timeTable.Stoptimerminutes8}, " +
                             $"Stoptimerdays8:{timeTable.Stoptimerdays8}, " +
                             $"Stoptimermodes8:{timeTable.Stoptimermodes8}, " +
                             $"Starttimerminutes9:{timeTable.Starttimerminutes9}, " +
                             $"Starttimerdays9:{timeTable.Starttimerdays9}, " +
                             $"Starttimermodes9:{timeTable.Starttimermodes9}, " +
                             $"Stoptimerminutes9:{timeTable.Stoptimerminutes9}, " +
                             $"Stoptimerdays9:{timeTable.Stoptimerdays9}, " +
                             $"Stoptimermodes9:{timeTable.Stoptimermodes9}, " +
                             $"Starttimerminutes10:{timeTable.Starttimerminutes10}, " +
                             $"Starttimerdays10:{timeTable.Starttimerdays10}, " +
                             $"Starttimermodes10:{timeTable.Starttimermodes10}, " +
                             $"Stoptimerminutes10:{timeTable.Stoptimerminutes10}, " +
                             $"Stoptimerdays10:{timeTable.Stoptimerdays10}, " +
                             $"Stoptimermodes10:{timeTable.Stoptimermodes10}, " +
                             $"Starttimerminutes11:{timeTable.Starttimerminutes11}, " +
                             $"Starttimerdays11:{timeTable.Starttimerdays11}, " +
                             $"Starttimermodes11:{timeTable.Starttimermodes11}, " +
                             $"Stoptimerminutes11:{timeTable.Stoptimerminutes11}, " +
                             $"Stoptimerdays11:{timeTable.Stoptimerdays11}, " +
                             $"Stoptimermodes11:{timeTable.Stoptimermodes11}, " +
                             $"Starttimerminutes12:{timeTable.Starttimerminutes12}, " +
                             $"Starttimerdays12:{timeTable.Starttimerdays12}, " +
                             $"Starttimermodes12:{timeTable.Starttimermodes12}, " +
                             $"Stoptimerminutes12:{timeTable.Stoptimerminutes12}, " +
                             $"Stoptimerdays12:{timeTable.Stoptimerdays12}, " +
                             $"Stoptimermodes12:{timeTable.Stoptimermodes12}, " +
                             $"Starttimerminutes13:{timeTable.Starttimerminutes13}, " +
                             $"Starttimerdays13:{timeTable.Starttimerdays13}, " +
                             $"Starttimermodes13:{timeTable.Starttimermodes13}, " +
                             $"Stoptimerminutes13:{timeTable.Stoptimerminutes13}, " +
                             $"Stoptimerdays13:{timeTable.Stoptimerdays13}, " +
                             $"Stoptimermodes13:{timeTable.Stoptimermodes13})";

            return setMessage;
        }

        /// <inheritdoc />
        public async Task<bool> InitiateTemporaryPairToChargingStation(uint timeoutMs)
        {
            // Temporary pairing is started with a fixed command. Success means only that the
            // command was accepted, not that pairing has finished;
            // TryTemporaryPairToChargingStation does the waiting.
            var response =
                await SendHelper.ExecFunction(TemporaryPairingMessage);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool> TryTemporaryPairToChargingStation(uint timeoutMs, CancellationToken cancellationToken)
        {
            // If the signal quality cannot be read, the method fails at once. If the quality is
            // already above 99, it succeeds without sending any pairing command.
            var signalQuality = await _loopSensor.GetSignalQuality();
            if (signalQuality == null)
            {
                return false;
            }

            if ((int?)signalQuality > 99)
            {
                return true;
            }

            // Pairing is started only when the current signal quality is 99 or below.
            if (!await InitiateTemporaryPairToChargingStation(timeoutMs))
            {
                return false;
            }

            // The method polls once a second, and after each delay it checks the timeout before
            // taking a reading. With timeoutMs 3000, readings are taken at about one and two
            // seconds, and the check after the third delay returns false. A null or low reading
            // just waits for the next round.
            var startedAt = DateTime.Now;

            while (!cancellationToken.IsCancellationRequested)
            {
                // If the token is cancelled during this wait, Task.Delay throws
                // TaskCanceledException rather than returning false.
                await Task.Delay(1000, cancellationToken);

                if (DateTime.Now > startedAt.AddMilliseconds(timeoutMs))
                {
                    return false;
                }

                signalQuality = await _loopSensor.GetSignalQuality();
                if (signalQuality == null)
                {
                    continue;
                }

                if ((int?)signalQuality <= 99)
                {
                    continue;
                }

                return true;
            }

            // This is reached only when cancellation is seen at the loop condition instead of
            // during the delay.
            return false;
        }

        /// <inheritdoc />
        public async Task<ushort?> GetPeriodTime(bool cached = true)
        {
            // The value is read from the loopPeriodTime key of the period-time query.
            return (ushort?)await GetPropertyValue(nameof(PeriodTime), GetPeriodTimeMessage,
                PeriodTimeValue, null, cached);
        }

        /// <inheritdoc />
        public async Task<bool> CheckIfChargingStationIsConnected()
        {
            // No query is made, so the answer is always false.
            return await Task.FromResult(false);
        }

        /// <inheritdoc />
        public async Task<bool> ResetPeriodTime()
        {
            // The period time is reset by sending a fixed value through SetPeriodTime, so the
            // reset also goes out with isTemporary set to 0.
            return await SetPeriodTime(0x4268);
        }

        /// <inheritdoc />
        public async Task<bool> SetPeriodTime(ushort periodTime)
        {
            // isTemporary is fixed at 0 here, which is how this differs from the pairing command.
            var response = await SendHelper.ExecFunction(string.Format(SetPeriodTimeMessage, periodTime));
            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool> SetPeriodTime(ushort periodTime, uint timeoutMs, CancellationToken cancellationToken)
        {
            // After a successful set, the method polls once a second. It returns true once signal
            // quality exceeds 99, and false when the timeout passes or the period time read back
            // differs from the one requested.
            var success = await SetPeriodTime(periodTime);
            if (!success)
            {
                return false;
            }

            var startedAt = DateTime.Now;
            while (!cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(1000, cancellationToken);

                if (DateTime.Now > startedAt.AddMilliseconds(timeoutMs))
                {
                    return false;
                }

                // The signal quality is read before the period check but only used after it. A
                // null quality does not compare as above 99, so the loop simply continues.
                var signalQuality = await _loopSensor.GetSignalQuality();

                // GetPeriodTime is called here with its default cached argument of true.
                var pt = await GetPeriodTime();

                // A null read-back also counts as a mismatch. For example, requesting 500 and
                // reading null returns false at once.
                if ((int?)pt != periodTime)
                {
                    return false;
                }

                if (!((int?)signalQuality > 99))
                {
                    continue;
                }

                return true;
            }

            return true;
        }

        /// <inheritdoc />
        public async Task<bool?> GetAdvancedSlopeControlEnabled()
        {
            // The value is read straight through SendHelper, with no property cached in this
            // class.
            return await SendHelper.GetNullableBoolean("DrivingSettings.GetSlopeEnabled()", "slopeEnabled");
        }

        /// <inheritdoc />
        public async Task<bool> SetAdvancedSlopeControl(bool enabled)
        {
            // A failure is logged before false is returned. This matters because
            // TransferMowerSettings sends this command as part of a snapshot.
            var message = "DrivingSettings.SetSlopeEnabled(slopeEnabled:" + enabled.ToMessageValue() + ")";

            var response = await SendHelper.ExecFunction(message);

            if (response.Failed)
            {
               _logger.Error("Unable to set advanced slope control.");
            }

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<LoopSensitivity> GetLoopSensitivity()
        {
            // Any nonzero byte counts as High, so 1 and 2 both give High. Zero gives Normal, and
            // an unreadable value gives Unknown.
            var sensitivity = await SendHelper.GetNullableUInt8("DrivingSettings.GetLoopSensitivty()", "loopSensitivity");

            if (sensitivity == null)
            {
                return LoopSensitivity.Unknown;
            }

            return (int?)sensitivity > 0 ? LoopSensitivity.High : LoopSensitivity.Normal;
        }

        /// <inheritdoc />
        public async Task<bool> SetLoopSensitivity(LoopSensitivity loopSensitivity)
        {
            // This is the reverse of GetLoopSensitivity: Normal sends 0 and High sends 1. Unknown
            // and undefined enum values throw before anything is sent instead of returning false.
            byte sensitivity;
            switch (loopSensitivity)
            {
                case LoopSensitivity.Unknown:
                    throw new ArgumentOutOfRangeException(nameof(loopSensitivity),
                        "Unknown loop sensitivity is not a valid sensitivity set value");
                case LoopSensitivity.Normal:
                    sensitivity = 0;
                    break;
                case LoopSensitivity.High:
                    sensitivity = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(loopSensitivity), loopSensitivity, null);
            }

            var message = $"DrivingSettings.SetLoopSensitivty(loopSensitivity:{sensitivity})";

            var response = await SendHelper.ExecFunction(message);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool?> GetLoopDetectionEnabled(bool cached = true)
        {
            // loopDetection is read directly through SendHelper each time.
            return await SendHelper.GetNullableBoolean("SystemSettings.GetLoopDetection()", "loopDetection");
        }

        /// <inheritdoc />
        public async Task<bool> SetLoopDetection(bool enabled)
        {
            var message = "SystemSettings.SetLoopDetection(loopDetection:" + enabled.ToMessageValue() + ")";

            var response = await SendHelper.ExecFunction(message);

            return !response.Failed;
        }

        /// <inheritdoc />
        public Task<bool> GetObstacleAvoidanceExists()
        {
            // Obstacle avoidance and speed restriction are answered locally with no commands: the
            // feature is reported as absent, its enabled state as false, and any attempt to set it
            // as failed.
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public Task<bool?> GetSpeedRestrictionEnabled()
        {
            return Task.FromResult((bool?)false);
        }

        /// <inheritdoc />
        public Task<bool> SetSpeedRestrictionEnabled(bool enabled)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public Task<bool> GetSpeedRestrictionExists()
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public Task<bool?> GetObstacleAvoidanceEnabled()
        {
            return Task.FromResult((bool?)false);
        }

        /// <inheritdoc />
        public Task<bool> SetObstacleAvoidanceEnabled(bool enabled)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public async Task<bool?> GetAutoPassageHandlingEnabled()
        {
            // The response is read under the key "enabled", taken from the constant shared with
            // heat supervision.
            return await SendHelper.GetNullableBoolean(
                "FollowWire.GetAutoPassageHandlingEnabled()",
                HeatSupervisionEnabledValue);
        }

        /// <inheritdoc />
        public async Task<bool> SetAutoPassageHandling(bool enabled)
        {
            var message = "FollowWire.SetAutoPassageHandlingEnabled(enabled:" + enabled.ToMessageValue() + ")";

            var response = await SendHelper.ExecFunction(message);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<GardenShape> GetGardenShape()
        {
            // This reads the settings for sub-area 0 and returns only their shape.
            var subAreaSettings = await GetSubAreaSettings();

            return subAreaSettings.GardenShape;
        }

        /// <inheritdoc />
        public async Task<bool> SetGardenShape(GardenShape gardenShape)
        {
            // The current sub-area settings are read first because SetSubareaSettings writes all
            // fields together. The four other values are sent back unchanged. If the shape read
            // back is Unknown, nothing is sent and false is returned.
            var subAreaSettings = await GetSubAreaSettings();
            if (subAreaSettings.GardenShape == GardenShape.Unknown)
            {
                return false;
            }

            byte gardenShapeValue;
            // Open, Normal and Complex map to 0, 1 and 2. Unknown throws, but only after the read
            // above has already happened.
            switch (gardenShape)
            {
                case GardenShape.Unknown:
                    throw new ArgumentOutOfRangeException(nameof(gardenShape));
                case GardenShape.Open:
                    gardenShapeValue = 0;
                    break;
                case GardenShape.Normal:
                    gardenShapeValue = 1;
                    break;
                case GardenShape.Complex:
                    gardenShapeValue = 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(gardenShape), gardenShape, null);
            }

            // The command always targets sub-area 0, which is the same sub-area GetSubAreaSettings
            // reads.
            var message =
                $"DrivingSettings.SetSubareaSettings(subareaId:0, gardenShape:{gardenShapeValue}, localIntCutLevel:{subAreaSettings.LocalIntCutLevel}, cutCurrentIntTime:{subAreaSettings.CutCurrentIntTime}, maxConfigWheelSpeed:{subAreaSettings.MaxConfigWheelSpeed}, localIntCutEnable:{subAreaSettings.LocalIntCutEnable})";

            var response = await SendHelper.ExecFunction(message);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool?> GetDemoModeEnabled()
        {
            return await SendHelper.GetNullableBoolean("SystemSettings.GetDemoMode()", "demoMode");
        }

        /// <inheritdoc />
        public async Task<bool> SetDemoMode(bool enabled)
        {
            var message = "SystemSettings.SetDemoMode(demoMode:" + enabled.ToMessageValue() + ")";

            var response = await SendHelper.ExecFunction(message);

            return !response.Failed;
        }

        /// <inheritdoc />
        public bool GetLonaExists()
        {
            // Lona is reported as absent without asking the mower.
            return false;
        }

        /// <inheritdoc />
        public Task<bool?> GetLonaEnabled()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public Task<bool> SetLonaEnabled(bool enabled)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public Task<bool?> GetRegulateToZeroAvailable()
        {
            // Regulate-to-zero is reported as unavailable without any query.
            return Task.FromResult((bool?)false);
        }

        /// <inheritdoc />
        public Task<bool?> GetRegulateToZeroEnabled()
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public Task<bool> SetRegulateToZeroEnabled(bool enabled)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public async Task<bool> CalibrateGuide()
        {
            // Success means only that the calibration command was accepted.
            var response = await SendHelper.ExecFunction("MowerCommands.CalibrateGuide()");

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool> SetWheelMotorPattern(WheelMotorPattern wheelMotorPattern)
        {
            // Normal sends 0 and IgnoreCollisionAndBoundary sends 1. Unknown and undefined values
            // throw before any command is sent.
            byte wheelMotorPatternValue;
            switch (wheelMotorPattern)
            {
                case WheelMotorPattern.Unknown:
                    throw new ArgumentOutOfRangeException(nameof(wheelMotorPattern));
                case WheelMotorPattern.Normal:
                    wheelMotorPatternValue = 0;
                    break;
                case WheelMotorPattern.IgnoreCollisionAndBoundary:
                    wheelMotorPatternValue = 1;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(wheelMotorPattern), wheelMotorPattern, null);
            }

            var response = await SendHelper.ExecFunction($"HardwareControl.WheelMotorPattern(wheelMotorPattern:{wheelMotorPatternValue})");

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool> SetOverrideMow(int overrideTime)
        {
            // overrideTime is sent unchanged as the duration argument, with no range check in this
            // class.
            var response = await SendHelper.ExecFunction(string.Format(SetOverrideMowMessage, overrideTime));

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<string> GetFeatureConfigVersionString(bool cached = true)
        {
            // The string is read under the configVersion key and can be refreshed through
            // RenewCache.
            return (string)await GetPropertyValue(nameof(ConfigVersion), GetFeatureConfigVersionStringMessage,
                    ConfigVersionValue, null, cached);
        }

        /// <inheritdoc />
        public async Task<Version> GetFeatureConfigVersion(bool cached = true)
        {
            // Group, type and variant are read in one query, and each is written into its cached
            // property. The first missing key sets that property to null and returns null, leaving
            // the later properties as they were. For example, group 3, type 1 and variant 2 give
            // 3.1.2, which SetFeatureConfigVersion sends back in the same order.
            var response =
                await SendHelper.GetAll(GetFeatureConfigVersionMessage);

            if (response.TryGetValue(ConfigGroupValue, out var configGroupObject))
            {
                ConfigGroup = Convert.ToUInt16(configGroupObject.Value);
            }
            else
            {
                ConfigGroup = null;
                return null;
            }

            if (response.TryGetValue(ConfigTypeValue, out var configTypeObject))
            {
                ConfigType = Convert.ToUInt16(configTypeObject.Value);
            }
            else
            {
                ConfigType = null;
                return null;
            }

            if (response.TryGetValue(ConfigVariantValue, out var configProcessingVariantObject))
            {
                ConfigVariant = Convert.ToUInt16(configProcessingVariantObject.Value);
            }
            else
            {
                ConfigVariant = null;
                return null;
            }

            // The null-forgiving operators are backed by the three assignments above, all of which
            // must have succeeded to reach this line.
            return new Version(ConfigGroup!.Value, ConfigType!.Value, ConfigVariant!.Value);
        }

        /// <inheritdoc />
        public async Task<ushort?> GetFeatureConfigGroup(bool cached = true)
        {
            // This uses the same query and cached property as GetFeatureConfigVersion, so a
            // refresh through either one updates the value the other sees.
            return (ushort?)await GetPropertyValue(nameof(ConfigGroup),
                    GetFeatureConfigVersionMessage,
                    ConfigGroupValue,
                    null,
                    cached);
        }

        /// <inheritdoc />
        public async Task<ushort?> GetFeatureConfigType(bool cached = true)
        {
            return (ushort?)await GetPropertyValue(nameof(ConfigType),
                    GetFeatureConfigVersionMessage,
                    ConfigTypeValue,
                    null,
                    cached);
        }

        /// <inheritdoc />
        public async Task<ushort?> GetFeatureConfigVariant(bool cached = true)
        {
            return (byte?)await GetPropertyValue(nameof(ConfigVariant),
                    GetFeatureConfigVersionMessage,
                    ConfigVariantValue,
                    null,
                    cached);
        }

        /// <inheritdoc />
        public async Task<bool> SetFeatureConfigVersionString(string configVersion)
        {
            // Double quotes are removed because the command wraps the value in quotes, so a"b is
            // sent as ab. A null string formats as empty. TryExecuteCommand reports true without
            // sending if the helper says the command cannot be executed.
            return await TryExecuteCommand(string.Format(SetFeatureConfigVersionStringMessage, configVersion?.Replace("\"", string.Empty)));
        }

        /// <inheritdoc />
        public async Task<bool> SetFeatureConfigVersion(Version? version)
        {
            // A null version fails without sending anything. Otherwise Major, Minor and Build fill
            // group, type and variant, so a Version built from two parts has Build -1 and sends
            // variant:-1.
            if (version == null)
            {
                return false;
            }

            return await TryExecuteCommand(string.Format(SetFeatureConfigVersionMessage, version.Major, version.Minor, version.Build));
        }

        /// <inheritdoc />
        public async Task<ReadyState> GetReadyState()
        {
            // The state starts as Available, and the Locked flag is added when the mower state
            // says locked, so a locked mower reports Available | Locked.
            var mowerState = await _mowerStateFunc.Invoke();
            var readyState = ReadyState.Available;
            if (mowerState.Locked)
            {
                readyState |= ReadyState.Locked;
            }

            return readyState;
        }

        /// <inheritdoc />
        public override async Task RenewCache()
        {
            // Every cached value is refreshed in turn: time and date from one query each, and the
            // rest through their getters with cached false. Each step is awaited before the next,
            // so an exception in one step stops the remaining refreshes.
            await RenewTimeCache();
            await RenewDateCache();
            await RenewEcoModeCache();
            await RenewPeriodTimeCache();
            await GetFeatureConfigVersion(false);
            await GetFeatureConfigVersionString(false);

            await GetHeatSupervisionEnabled(false);
        }

        /// <inheritdoc />
        public async Task<bool> TryTemporaryPairToChargingStation(uint serialNumber)
        {
            // This delegates to the serial-number overload with a 30000 timeout and no
            // cancellation, and that overload resolves to false without contacting the mower.
            return await TryTemporaryPairToChargingStation(serialNumber, 30000, CancellationToken.None);
        }

        /// <inheritdoc />
        public async Task<bool> TryTemporaryPairToChargingStation(uint serialNumber, uint timeoutMs, CancellationToken cancellationToken)
        {
            return await Task.FromResult(false);
        }

        /// <inheritdoc />
        public async Task<bool> TryPairToChargingStation(uint serialNumber)
        {
            return await Task.FromResult(false);
        }

        /// <inheritdoc />
        public async Task<bool> CheckIfChargingStationIsConnected(uint serialNumber)
        {
            return await Task.FromResult(false);
        }

        /// <inheritdoc />
        public async Task<int?> GetNominalChargingCurrent()
        {
            // nominalCurrent is read directly, with null passed to the helper as the fallback
            // value.
            return await SendHelper.Get<int?>(GetPSUNominalCurrentMessage, NominalCurrentValue, null);
        }

        /// <inheritdoc />
        public async Task<bool> ResetNominalChargingCurrent()
        {
            var response = await SendHelper.ExecFunction(ResetPSUNominalCurrentMessage);

            return !response.Failed;
        }

        /// <inheritdoc />
        public async Task<bool> SetHeatSupervision(bool enabled)
        {
            // Heat supervision is sent as 1 or 0 through TryExecuteCommand, so the method reports
            // true without sending when the helper says the command cannot run.
            var value = enabled ? 1 : 0;

            return await TryExecuteCommand(string.Format(SetHeatSupervisionMessage, value));
        }

        /// <inheritdoc />
        public async Task<bool> SetPSUNominalCurrent(uint current)
        {
            var response = await SendHelper.ExecFunction(string.Format(SetPsuNominalCurrentMessage, current));

            return !response.Failed;
        }

        /// <inheritdoc />
        public Task<bool> GetBounceTurnExists()
        {
            // Bounce turn and the current site id are answered locally with fixed values, and no
            // commands are sent.
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public Task<bool?> GetBounceTurnEnabled()
        {
            return Task.FromResult((bool?)false);
        }

        /// <inheritdoc />
        public Task<bool> SetBounceTurnEnabled(bool enabled)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public Task<bool> SetCurrentSiteId(uint currentSiteId)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public async Task<bool?> GetHeatSupervisionEnabled(bool cached = true)
        {
            // The value is read under the key "enabled" and can be refreshed through RenewCache.
            return (bool?)await GetPropertyValue(
                    nameof(HeatSupervisionEnabled),
                    GetHeatSupervisionMessage,
                    HeatSupervisionEnabledValue,
                    null,
                    cached);
        }

        /// <inheritdoc />
        public async Task<bool> TransferMowerSettings(SnapshotModel snapshot, 
            ushort pinCode = 0, 
            bool hasHeadlights = true, 
            bool hasComboard = true,
            bool hasCuttingHeight = true)
        {
            // The three stages run in order, and &= evaluates its right side every time, so a
            // failing stage does not stop the later ones. The result is true only if all three
            // stages succeeded.
            var success = await SetTimeTable(snapshot);
            success &= await SetDriveSettings(snapshot, hasComboard);
            success &= await SetMowerSettings(snapshot, pinCode, hasHeadlights, hasComboard, hasCuttingHeight);

            return success;
        }

        /// <inheritdoc />
        public Task<bool> InitiateTemporaryPairToChargingStationAutoSync()
        {
            // Auto-sync pairing and the going-home battery level are answered locally with false
            // or null, and no commands are sent.
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public bool IsChargingStationAutoSyncAvailable()
        {
            return false;
        }

        /// <inheritdoc />
        public Task<bool> IsChargingStationConnectedAutoSync()
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public Task<uint?> GetBatteryLevelGoingHome()
        {
            return Task.FromResult((uint?)null);
        }

        /// <inheritdoc />
        public Task<bool> SetBatteryLevelGoingHome(uint level)
        {
            return Task.FromResult(false);
        }

        /// <inheritdoc />
        public bool SetBatteryLevelGoingHomeExists()
        {
            return false;
        }

        /// <inheritdoc />
        public Task<bool> SetTimeZone(string timeZoneInTzFormat, int utcOffsetInSeconds, bool automaticTimeSyncEnabled)
        {
            throw new NotImplementedException("SetTimeZone is not available for G3.");
        }

        /// <inheritdoc />
        public Task<bool> SetTimeZoneExists()
        {
            throw new NotImplementedException("SetTimeZoneExists is not available for G3.");
        }

        /// <inheritdoc />
        public Task<string> GetTimeZone()
        {
            throw new NotImplementedException("GetTimeZone is not available for G3.");
        }

        /// <inheritdoc />
        public Task<bool?> GetAutomaticTimeSyncEnabled()
        {
            throw new NotImplementedException("GetAutomaticTimeSyncEnabled is not available for G3.");
        }

        /// <summary>
        /// The enum is mapped to the numbers the corridor command expects. Unknown throws
        /// InvalidOperationException, and any other unlisted value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static byte TranslateWireInGuideState(WireInGuideState wireInGuideState)
        {
            return wireInGuideState switch
            {
                WireInGuideState.TerminateFollow => 0,
                WireInGuideState.TemporarilyCloser => 1,
                WireInGuideState.DriveOutside => 2,
                WireInGuideState.Unknown => throw new InvalidOperationException(
                    "WireInGuideState can not be unknown."),
                _ => throw new ArgumentOutOfRangeException(nameof(wireInGuideState), wireInGuideState, null)
            };
        }

        /// <summary>
        /// System settings are applied in a fixed order, always with &amp;= so that every step
        /// runs. The PIN-protected steps (security, comboard and geofence) count as success without
        /// sending when pinCode is 0. The has* flags skip cutting height, headlights and comboard
        /// for mowers without them.
        /// </summary>
        private async Task<bool> SetMowerSettings(
            SnapshotModel snapshot,
            ushort pinCode,
            bool hasHeadlights,
            bool hasComboard,
            bool hasCuttingHeight)
        {
            var success = await SetMmiSettings(snapshot.SystemSettings?.MmiSettings);
            success &= await SetSecuritySettings(snapshot.SystemSettings?.SecuritySettings, pinCode);
            if (hasCuttingHeight)
            {
                success &= await SetCuttingHeight(snapshot.SystemSettings?.CuttingHeight?.CurrentHeight);
            }

            if (hasHeadlights)
            {
                success &= await SetHeadlightSettings(snapshot.SystemSettings?.HeadlightSettings);
            }

            success &= await SetUltrasonicEnabled(snapshot.DrivingSettings?.UltrasonicSettings?.UltrasonicEnable);
            if (hasComboard)
            {
                success &= await SetComboardSettings(snapshot.SystemSettings?.ComBoardSettings, pinCode);
            }

            success &= await SetGeofenceSettings(snapshot.SystemSettings?.GeofenceSensitivity, pinCode);
            success &= await SetMowerHouse(snapshot.DrivingSettings?.ChargingStationSettings?.MowerHouseInstalled);
            // Eco mode is enabled only when Mode equals 1. A null or any other mode sends disabled
            // rather than skipping the step.
            success &= await SetEcoMode(snapshot.SystemSettings?.EcoMode?.Mode == 1);
            // Slope was already sent as a raw number by SetSlopeEnable in the drive stage. Here
            // any value above 0 sends enabled, and null sends disabled.
            success &= await SetAdvancedSlopeControl(snapshot.DrivingSettings?.SlopeSettings?.SlopeEnable > 0);
            success &= await SetWeatherTimer(snapshot.Timer?.Autotimer?.Enabled);

            return success;
        }

        /// <summary>
        /// Only 1 enables the timer. Null or any other number sends False, so the timer is switched
        /// off when the snapshot has no autotimer.
        /// </summary>
        private async Task<bool> SetWeatherTimer(int? enabled)
        {
            var success = await TryExecuteCommand("Autotimer.SetEnabled(enabled:" + (enabled == 1 ? "True" : "False") + ")");
            if (!success)
            {
                _logger.Error("Unable to set weather timer.");
            }

            return success;
        }

        /// <summary>
        /// A null value counts as success without sending. Otherwise the command takes the literal
        /// text True or False.
        /// </summary>
        private async Task<bool> SetMowerHouse(bool? mowerHouseInstalled)
        {
            if (mowerHouseInstalled == null)
            {
                return true;
            }

            var message = "ChargingStation.SetMowerHouseInstalled(mowerHouseInstalled:" + (mowerHouseInstalled.Value ? "True" : "False") + ")";
            var success = await TryExecuteCommand(message);
            if (!success)
            {
                _logger.Error("Unable to set mower house installed.");
            }

            return success;
        }

        /// <summary>
        /// The command is skipped as success when no geofence section exists or pinCode is 0.
        /// cmdInitiator is fixed at 0, and the caller's PIN goes into currentPIN1.
        /// </summary>
        private async Task<bool> SetGeofenceSettings(GeofenceSensitivity geofenceSensitivity, ushort pinCode)
        {
            if (geofenceSensitivity == null ||
                pinCode == 0)
            {
                return true;
            }

            var message = $"SystemSettings.SetGeofenceSensitivity(cmdInitiator:0, currentPIN1:{pinCode}, geofenceSensitivity:{geofenceSensitivity.GeofenceSensitivityLevel}, protectionAreaRadius_m:{geofenceSensitivity.ProtectionAreaRadiusM}, timeOutsideGeofence_s:{geofenceSensitivity.TimeOutsideGeofenceS})";
            var success = await TryExecuteCommand(message);
            if (!success)
            {
                _logger.Error("Unable to set geofence settings.");
            }

            return success;
        }

        /// <summary>
        /// This follows the same rules as the geofence settings: it is skipped when the section is
        /// missing or pinCode is 0, and the PIN goes into currentPIN1.
        /// </summary>
        private async Task<bool> SetComboardSettings(ComBoardSettings comboardSettings, ushort pinCode)
        {
            if (comboardSettings == null ||
                pinCode == 0)
            {
                return true;
            }

            var message = $"SystemSettings.SetComBoardSettings(cmdInitiator:0, currentPIN1:{pinCode}, comBoardPowerMode:{comboardSettings.ComBoardPowerMode}, disabledComInterface:{comboardSettings.DisabledComboardInterface})";
            var success = await TryExecuteCommand(message);
            if (!success)
            {
                _logger.Error("Unable to set comboard settings.");
            }

            return success;
        }

        /// <summary>
        /// The snapshot's number is passed through unchanged as the enabled argument. Null counts
        /// as success without sending.
        /// </summary>
        private async Task<bool> SetUltrasonicEnabled(int? ultrasonicEnabled)
        {
            if (ultrasonicEnabled == null)
            {
                return true;
            }

            var success = await TryExecuteCommand($"Ultrasonic.SetEnabled(enabled:{ultrasonicEnabled})");
            if (!success)
            {
                _logger.Error("Unable to enable ultrasonic.");
            }

            return success;

        }

        /// <summary>
        /// Both headlight commands are attempted even if the first one fails, and a single log
        /// entry covers either failure.
        /// </summary>
        private async Task<bool> SetHeadlightSettings(HeadlightSettings headlightSettings)
        {
            if (headlightSettings == null)
            {
                return true;
            }

            var success = await TryExecuteCommand($"Headlights.SetScheme(scheme:{headlightSettings.Scheme})");
            success &=
                await TryExecuteCommand(
                    "Headlights.SetErrorIndicationEnabled(errorIndicationEnabled:" +
                    (headlightSettings.ErrorIndicationEnabled ? "True" : "False") + ")");
            if (!success)
            {
                _logger.Error("Unable to set headlight settings.");
            }

            return success;
        }

        /// <summary>
        /// The MMI fields are copied from the snapshot, while terrainSetting is always sent as 0.
        /// </summary>
        private async Task<bool> SetMmiSettings(MmiSettings mmiSettings)
        {
            if (mmiSettings == null)
            {
                return true;
            }

            var message =
                $"SystemSettings.SetMmiSettings(language_LCID:{mmiSettings.LanguageLCID}, messageLevel:{mmiSettings.MessageLevel}, userMmiOptions:{mmiSettings.UserMmiOptions}, country:{mmiSettings.Country}, timeZone:{mmiSettings.TimeZone}, systemMmiOptions:{mmiSettings.SystemMmiOptions}, unit:{mmiSettings.Unit}, terrainSetting:0)";

            var success = await TryExecuteCommand(message);
            if (!success)
            {
                _logger.Error("Unable to set MMI settings.");
            }

            return success;
        }

        /// <summary>
        /// A null height counts as success without sending.
        /// </summary>
        private async Task<bool> SetCuttingHeight(int? cuttingHeight)
        {
            if (cuttingHeight == null)
            {
                return true;
            }

            // Values above 9 are converted to a level using integer division. For example, 45
            // gives (45 - 20) / 5 + 1 = 6, 47 also gives 6, and 20 gives 1. Values from 0 to 9 are
            // sent unchanged.
            if (cuttingHeight > 9)
            {
                cuttingHeight = (cuttingHeight - 20) / 5 + 1;
            }

            var success = await TryExecuteCommand($"CuttingHeight.SetHeight(height:{cuttingHeight})");
            if (!success)
            {
                _logger.Error("Unable to set cutting height.");
            }

            return success;
        }

        /// <summary>
        /// A null range counts as success without sending. Otherwise Range is sent as the range
        /// argument.
        /// </summary>
        private async Task<bool> SetChargingStationRange(ChargingStationRange chargingStationRange)
        {
            if (chargingStationRange == null)
            {
                return true;
            }

            var success = await TryExecuteCommand($"DrivingSettings.SetCSRange(range:{chargingStationRange.Range})");
            if (!success)
            {
                _logger.Error("Unable to set charging station range.");
            }

            return success;
        }

        /// <summary>
        /// A null width counts as success without sending. Otherwise the width becomes the max of
        /// the boundary corridor.
        /// </summary>
        private async Task<bool> SetCorridorWidth(int? corridorWidth)
        {
            if (corridorWidth == null)
            {
                return true;
            }

            //min should always be 0
            var success = await TryExecuteCommand($"FollowWire.SetBoundaryCorridor(min:0, max:{corridorWidth})");
            if (!success)
            {
                _logger.Error("Unable to set cooridor width.");
            }

            return success;
        }

        /// <summary>
        /// The command is skipped as success when the section is missing or pinCode is 0. It
        /// carries the PIN with the alarm, time-lock and function settings.
        /// </summary>
        private async Task<bool> SetSecuritySettings(SecuritySettings securitySettings, ushort pinCode)
        {
            if (securitySettings == null || pinCode == 0)
            {
                return true;
            }

            var message =
                $"SystemSettings.SetSecuritySettings(currentPIN1:{pinCode}, alarmTime:{securitySettings.AlarmTime}, timeLockInterval:{securitySettings.TimeLockInterval}, securityFunctions:{securitySettings.SecurityFunctions})";

            var success = await TryExecuteCommand(message);
            if (!success)
            {
                _logger.Error("Unable to set security settings.");
            }

            return success;
        }

        /// <summary>
        /// Drive settings are applied in order with &amp;=, so every step runs. Corridors go out
        /// twice: first through SetCorridorItem, which logs a failed corridor and moves on, and
        /// then as raw values through the list overload, which stops at the first failure.
        /// </summary>
        private async Task<bool> SetDriveSettings(SnapshotModel snapshot, bool hasComboard)
        {
            var success = await SetCorridors(snapshot);
            success &= await SetFollowWireIn(snapshot.DrivingSettings?.FollowWireIn);
            success &= await SetFollowWireOut(snapshot.DrivingSettings?.FollowWireOut);
            success &= await SetChargingStationRange(snapshot.DrivingSettings?.ChargingStationRange);
            success &= await SetCorridorWidth(snapshot.DrivingSettings?.CorridorSettings?.BoundaryCorridorWidth);
            success &= await SetCorridors(snapshot.DrivingSettings?.Corridors);
            success &= await SetExitAngles(snapshot.DrivingSettings?.ExitAngles);
            success &= await SetDrivePastWire(snapshot.DrivingSettings?.AdvancedDriveSettings);
            success &= await SetSubAreaSettings(snapshot.DrivingSettings?.SubAreaSettings);
            if (hasComboard)
            {
                // GPS navigation is only sent when the mower has a comboard.
                success &= await SetGpsNavigation(snapshot.DrivingSettings?.GpsSettings?.GpsNavigationEnabled);
            }

            success &= await SetSlopeEnable(snapshot.DrivingSettings?.SlopeSettings?.SlopeEnable);

            return success;
        }

        /// <summary>
        /// The snapshot number is sent as it is. The system-settings stage later sends slope again
        /// as a true/false value.
        /// </summary>
        private async Task<bool> SetSlopeEnable(int? slopeEnable)
        {
            if (slopeEnable == null)
            {
                return true;
            }

            var success =
                await TryExecuteCommand($"DrivingSettings.SetSlopeEnabled(slopeEnabled:{slopeEnable})");
            if (!success)
            {
                _logger.Error("Unable to set slope enabled.");
            }

            return success;
        }

        private async Task<bool> SetGpsNavigation(bool? gpsEnabled)
        {
            if (gpsEnabled == null)
            {
                return true;
            }

            var message = "GpsNavigation.SetEnabled(enabled:" + (gpsEnabled.Value ? "True" : "False") + ")";
            var success = await TryExecuteCommand(message);
            if (!success)
            {
                _logger.Error("Unable to set GPS navigation.");
            }

            return success;
        }

        /// <summary>
        /// This uses the snapshot's own subareaId and gardenShape number, unlike SetGardenShape,
        /// which always targets sub-area 0.
        /// </summary>
        private async Task<bool> SetSubAreaSettings(SubareaSettings subAreaSettings)
        {
            if (subAreaSettings == null)
            {
                return true;
            }

            var message = $"DrivingSettings.SetSubareaSettings(subareaId:{subAreaSettings.SubAreaId}, gardenShape:{subAreaSettings.GardenShape}, localIntCutLevel:{subAreaSettings.LocalIntCutLevel}, cutCurrentIntTime:{subAreaSettings.CutCurrentIntTime}, maxConfigWheelSpeed:{subAreaSettings.MaxConfigWheelSpeed}, localIntCutEnable:{subAreaSettings.LocalIntCutEnable})";
            var success = await TryExecuteCommand(message);
            if (!success)
            {
                _logger.Error("Unable to set sub area settings.");
            }

            return success;
        }

        /// <summary>
        /// A null section counts as success without sending. Otherwise DrivePastWire is sent as the
        /// distance.
        /// </summary>
        private async Task<bool> SetDrivePastWire(AdvancedDriveSettings advancedSettings)
        {
            if (advancedSettings == null)
            {
                return true;
            }

            var success =
                await TryExecuteCommand($"DrivingSettings.SetDrivePastWire(distance:{advancedSettings.DrivePastWire})");
            if (!success)
            {
                _logger.Error("Unable to set drive past wire.");
            }

            return success;
        }

        /// <summary>
        /// A null section counts as success without sending. Otherwise all six exit-angle values go
        /// out in one command.
        /// </summary>
        private async Task<bool> SetExitAngles(ExitAngles exitAngles)
        {
            if (exitAngles == null)
            {
                return true;
            }

            var message = $"DrivingSettings.SetExitAngles(reversingDistance:{exitAngles.ReversingDistance}, minAngle1:{exitAngles.MinAngle1}, maxAngle1:{exitAngles.MaxAngle1}, minAngle2:{exitAngles.MinAngle2}, maxAngle2:{exitAngles.MaxAngle2}, propFirstSector:{exitAngles.PropFirstSector})";
            var success = await TryExecuteCommand(message);
            if (!success)
            {
                _logger.Error("Unable to set exit angles.");
            }

            return success;
        }

        /// <summary>
        /// The method stops at the first failed corridor and returns false, so later corridors are
        /// never sent. An empty list succeeds without sending anything.
        /// </summary>
        private async Task<bool> SetCorridors(IEnumerable<Corridor> corridors)
        {
            if (corridors == null)
            {
                return true;
            }

            foreach (var corridor in corridors)
            {
                var message = $"DrivingSettings.SetCorridor(loopWire:{corridor.LoopWire}, minDistToWire:{corridor.MinDistToWire}, maxDistToWire:{corridor.MaxDistToWire}, wireInGuideCorridor:{corridor.WireInGuideCorridor}, autoDistanceEnable:{corridor.AutoDistanceEnable})";
                var success = await TryExecuteCommand(message);
                if (!success)
                {
                    _logger.Error($"Unable to set corridor for loop wire {corridor.LoopWire}.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// This follows the same stop-at-first-failure rule as the corridor list, with one command
        /// per loop wire.
        /// </summary>
        private async Task<bool> SetFollowWireIn(IEnumerable<FollowWireIn> followWires)
        {
            if (followWires == null)
            {
                return true;
            }

            foreach (var followWire in followWires)
            {
                var message = $"DrivingSettings.SetFollowWireIn(loopWire:{followWire.LoopWire}, delayTime:{followWire.DelayTime}, followWireInEnable:{followWire.FollowWireInEnable})";
                var success = await TryExecuteCommand(message);
                if (!success)
                {
                    _logger.Error($"Unable to set follow wire in settings for loop wire {followWire.LoopWire}.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Each start position is sent separately, and the first failure ends the loop and returns
        /// false.
        /// </summary>
        private async Task<bool> SetFollowWireOut(IEnumerable<FollowWireOut> followWires)
        {
            if (followWires == null)
            {
                return true;
            }

            foreach (var followWire in followWires)
            {
                // The snapshot holds no passage cutting value, so passageCuttingEnable is filled
                // from StartPositionEnable as well.
                var message = $"DrivingSettings.SetFollowWireOut(startPositionId:{followWire.StartPositionId}, loopWire:{followWire.LoopWire}, runningDistance:{followWire.RunningDistance}, proportion:{followWire.Proportion}, startPositionEnable:{followWire.StartPositionEnable}, passageCuttingEnable:{followWire.StartPositionEnable})";
                var success = await TryExecuteCommand(message);
                if (!success)
                {
                    _logger.Error($"Unable to set follow wire out settings for loop wire {followWire.LoopWire}.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both of these refresh their cached values by calling the matching getter with cached
        /// false.
        /// </summary>
        private async Task RenewPeriodTimeCache()
        {
            await GetPeriodTime(false);
        }

        private async Task RenewEcoModeCache()
        {
            await GetEcoMode(false);
        }

        /// <summary>
        /// Four cached values are filled from one date query instead of four separate
        /// GetPropertyValue calls, and a missing key stores null. Convert.ToUInt16 and
        /// Convert.ToByte throw OverflowException for out-of-range values, for example a month of
        /// 300.
        /// </summary>
        private async Task RenewDateCache()
        {
            var response = await SendHelper.GetAll(DateMessage);

            if (response.TryGetValue(DateFormatValue, out var dateFormatObject))
            {
                DateFormat = Convert.ToString(dateFormatObject.Value);
            }
            else
            {
                DateFormat = null;
            }

            if (response.TryGetValue(YearValue, out var yearObject))
            {
                Year = Convert.ToUInt16(yearObject.Value);
            }
            else
            {
                Year = null;
            }

            if (response.TryGetValue(MonthValue, out var monthObject))
            {
                Month = Convert.ToByte(monthObject.Value);
            }
            else
            {
                Month = null;
            }

            if (response.TryGetValue(DayValue, out var dayObject))
            {
                Day = Convert.ToByte(dayObject.Value);
            }
            else
            {
                Day = null;
            }
        }

        /// <summary>
        /// Hour, minute and second are filled from one time query in the same way, and a missing
        /// key stores null.
        /// </summary>
        private async Task RenewTimeCache()
        {
            var response = await SendHelper.GetAll(TimeMessage);

            if (response.TryGetValue(HourValue, out var hourObject))
            {
                Hour = Convert.ToByte(hourObject.Value);
            }
            else
            {
                Hour = null;
            }

            if (response.TryGetValue(MinuteValue, out var minuteResponse))
            {
                Minute = Convert.ToByte(minuteResponse.Value);
            }
            else
            {
                Minute = null;
            }

            if (response.TryGetValue(SecondValue, out var secondObject))
            {
                Second = Convert.ToByte(secondObject.Value);
            }
            else
            {
                Second = null;
            }
        }

        /// <summary>
        /// Missing keys leave the new object's default values, and no failure is reported.
        /// SetGardenShape relies on the shape read here to decide whether to send.
        /// </summary>
        private async Task<SubAreaSettings> GetSubAreaSettings()
        {
            var subAreaSettings = new SubAreaSettings();
            
            var response =
                await SendHelper.GetAll("DrivingSettings.GetSubareaSettings(subareaId:0)");

            if (response.TryGetValue("gardenShape", out var gardenShapeObject))
            {
                subAreaSettings.GardenShapeId = Convert.ToByte(gardenShapeObject.Value);
            }

            if (response.TryGetValue("localIntCutLevel", out var localIntCutLevelObject))
            {
                subAreaSettings.LocalIntCutLevel = Convert.ToByte(localIntCutLevelObject.Value);
            }

            if (response.TryGetValue("cutCurrentIntTime", out var cutCurrentIntTimeObject))
            {
                subAreaSettings.CutCurrentIntTime = Convert.ToUInt16(cutCurrentIntTimeObject.Value);
            }

            if (response.TryGetValue("maxConfigWheelSpeed", out var maxConfigWheelSpeedObject))
            {
                subAreaSettings.MaxConfigWheelSpeed = Convert.ToUInt16(maxConfigWheelSpeedObject.Value);
            }

            if (response.TryGetValue("localIntCutEnable", out var localIntCutEnableObject))
            {
                subAreaSettings.LocalIntCutEnable = Convert.ToByte(localIntCutEnableObject.Value);
            }

            return subAreaSettings;
        }

        /// <summary>
        /// A null or empty task list sends nothing and counts as success. This path calls
        /// ExecFunction directly, so CanExecuteCommand is not consulted.
        /// </summary>
        private async Task<bool> SetTimeTable(SnapshotModel snapshot)
        {
            if (snapshot.Timer?.CalendarTasks == null ||
                snapshot.Timer.CalendarTasks.Any() == false)
            {
                return true;
            }

            var message =
                GetTimeTableSetMessage(snapshot.Timer.CalendarTasks);

            var response = await SendHelper.ExecFunction(message);
            if (response.Failed)
            {
                _logger.Error("Unable to set time table.");
            }
            
            return !response.Failed;
        }

        /// <summary>
        /// Snapshot numbers are narrowed with casts. WireInGuideCorridor is cast to the enum and
        /// then translated back, so a value with no matching member throws from
        /// TranslateWireInGuideState. A failed corridor is logged and the loop continues, unlike
        /// the list overload.
        /// </summary>
        private async Task<bool> SetCorridors(SnapshotModel snapshot)
        {
            if (snapshot.DrivingSettings?.Corridors == null)
            {
                return true;
            }

            var success = true;

            foreach (var corridor in snapshot.DrivingSettings.Corridors)
            {
                var checkResponse =
                    await SetCorridorItem(
                        (byte)corridor.LoopWire,
                        (sbyte)corridor.MinDistToWire,
                        (sbyte)corridor.MaxDistToWire,
                        (WireInGuideState)corridor.WireInGuideCorridor,
                        corridor.AutoDistanceEnable == 1);

                if (checkResponse)
                {
                    continue;
                }

                _logger.Error($"Unable to set corridor for loop wire {corridor.LoopWire}.");
                success = false;
            }

            return success;
        }

        /// <summary>
        /// When SendHelper reports that a command cannot be executed, nothing is sent and true is
        /// returned, so that command does not make the snapshot transfer report failure.
        /// </summary>
        private async Task<bool> TryExecuteCommand(string command)
        {
            if (!SendHelper.CanExecuteCommand(command))
            {
                return true;
            }
            
            var response = await SendHelper.ExecFunction(command);

            return !response.Failed;
        }
    }
}
