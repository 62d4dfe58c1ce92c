/*
 * Controls the ultrasonic obstacle sensors over two nodes. The ultrasonic node takes enable,
 * filter, raw, address and gain commands, and the main node answers combined distance, enabled,
 * simulation and object-sensor queries. Many actions first ask SendHelper whether a per-sensor
 * UltrasonicRaw command exists on the ultrasonic node. If it does, they address each sensor by
 * index; otherwise they fall back to the combined or left/right commands. The sensor count is the
 * size of the position-to-index map given at construction, and no fields change after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using JalveLor.Robotics.MowerInterface.Enumerations;
using JalveLor.Robotics.MowerInterface.Extensions;
using JalveLor.Robotics.MowerInterface.G4.Components;

namespace JalveLor.Robotics.MowerInterface.G4
{
    public class UltrasonicSensor : NoCacheComponentBase, IUltrasonicSensor
    {
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private const string EnableBothMessage = "Ultrasonic.EnableSensors()";
        private const string DisableMessage = "Ultrasonic.DisableSensors()";
        private const string EnableLeftOnlyMessage = "Ultrasonic.EnableLeftSensorOnly()";
        private const string EnableRightOnlyMessage = "Ultrasonic.EnableRightSensorOnly()";
        private const string GetDistanceMessage = "Ultrasonic.GetDistance()";
        private const string GetEnabledMessage = "Ultrasonic.GetEnabled()";
        private const string GetErrorMessage = "Ultrasonic.GetError()";
        private const string SetObjectFilterMessage = "Ultrasonic.SetObjectFilter(maxDistance:{0}, minDistance:{1}, minSignalStrength:{2}, maxNumberOfObjects:{3})";
        private const string SetConfigurationMessage = "Ultrasonic.SetConfiguration(body:2, sensitivity:30)";

        private const string ResetMessage = "UltrasonicRaw.FactoryReset()";
        private const string ConfigureAddressMessage = "UltrasonicRaw.ConfigureAddress(newAddress:{0}, distance:{1}, tolerance:{2})";
        private const string SetSensorGainMessage = "UltrasonicRaw.SetSensorGain(gain:{0})";
        private const string GetSensorAddressMessage = "UltrasonicRaw.GetSensorAddress(sensorIndex:{0})";
        private const string GetSimulationMessage = "UltrasonicRawSim.GetSimulation(index:{0})";
        private const string SetSimulationMessage = "UltrasonicRawSim.SetSimulation(index:{0}, isSimulation:{1})";
        private const string SetEnableMessage = "UltrasonicRaw.SetEnabled(index:{0}, isEnabled:{1})";
        private const string GetErrorStatusMessage = "UltrasonicRaw.GetErrorStatus(index:{0})";
        private const string GetDistanceForIndexMessage = "UltrasonicRaw.GetDistance(index:{0})";

        private const string GetObjectSensorEnabledMessage = "ObjectSensor.GetEnabled()";
        private const string SetObjectSensorEnabledMessage = "ObjectSensor.SetEnabled(isEnabled:{0})";

        private const string ConfigureAddressValue = "status";
        private const string DistanceValue = "distance";
        private const string EnabledValue = "isEnabled";
        private const string ErrorCodeValue = "error";
        private const string SignalErrorValue = "signalError";
        private const string AddressValue = "address";
        private const string SimulationValue = "isSimulation";

        private readonly MowerNode _ultrasonicNode;
        private readonly MowerNode _mainNode;
        /// <summary>
        /// The loops use indices 0 to Count-1 directly rather than the map's values, so a map of
        /// Left→0 and Right→1 makes them address indices 0 and 1.
        /// </summary>
        private readonly int _numberOfSensors;

        public UltrasonicSensor(
            SendHelper sendHelper,
            MowerNode ultrasonicNode,
            MowerNode mainNode,
            bool cacheEnabled,
            TimeSpan expiresAfter,
            Dictionary<UltrasonicSensorPosition, int> sensorPositionToIndexDictionary)
            : base(sendHelper)
        {
            _ultrasonicNode = ultrasonicNode;
            _mainNode = mainNode;
            _numberOfSensors = sensorPositionToIndexDictionary.Count;
            SensorPositions = sensorPositionToIndexDictionary;
            // The cache settings passed in are used only to build this component description for
            // the ultrasonic node.
            ComponentInfo = new UltrasonicComponent(ultrasonicNode, sendHelper, cacheEnabled, expiresAfter);
        }

        public IComponentInfo ComponentInfo { get; }
        public Dictionary<UltrasonicSensorPosition, int> SensorPositions { get; }

        public async Task<bool> EnableSensor(UltrasonicSensorPosition position)
        {
            IResponse response = null;
            // The per-index path looks up the index in SensorPositions. Without that command, only
            // Left and Right have dedicated commands; any other position logs an error and leaves
            // response null.
            if (SendHelper.CommandExists("UltrasonicRaw", "SetEnabled", _ultrasonicNode))
            {
                if (!SensorPositions.TryGetValue(position, out var sensorIndex))
                {
                    _logger.Error($"Failed to get sensor index for sensor position: {position}");
                    return false;
                }

                response = await SendHelper.ExecFunction(string.Format(SetEnableMessage, sensorIndex, 1), _ultrasonicNode);
            }
            else
            {
                switch (position)
                {
                    case UltrasonicSensorPosition.Right:
                        response = await SendHelper.ExecFunction(EnableRightOnlyMessage, _ultrasonicNode);
                        break;
                    case UltrasonicSensorPosition.Left:
                        response = await SendHelper.ExecFunction(EnableLeftOnlyMessage, _ultrasonicNode);
                        break;
                    default:
                        _logger.Error($"Ultrasonic sensor posistion: {position} not availible");
                        break;
                }
            }

            // The pattern match is false when response is null, so an unmapped or unsupported
            // position reports failure rather than throwing.
            return response is { Failed: false };
        }

        public async Task<bool> Enable()
        {
            IResponse response = null;
            if (SendHelper.CommandExists("UltrasonicRaw", "SetEnabled", _ultrasonicNode))
            {
                // Enables the indices in order and stops at the first failed reply, leaving later
                // sensors untouched; the result reflects the last reply sent. With a count of
                // zero, response stays null and the method returns false.
                for (var i = 0; i < _numberOfSensors; i++)
                {
                    response = await SendHelper.ExecFunction(string.Format(SetEnableMessage, i, 1), _ultrasonicNode);
                    if (response.Failed)
                    {
                        break;
                    }
                }
            }
            else
            {
                response = await SendHelper.ExecFunction(EnableBothMessage, _ultrasonicNode);
            }

            return response is { Failed: false };
        }

        public async Task<bool> EnableBoth()
        {
            var message = await SendHelper.ExecFunction(EnableBothMessage, _ultrasonicNode);

            return !message.Failed;
        }

        public async Task<bool> EnableLeftOnly()
        {
            var message = await SendHelper.ExecFunction(EnableLeftOnlyMessage, _ultrasonicNode);

            return !message.Failed;
        }

        public async Task<bool> EnableRightOnly()
        {
            var message = await SendHelper.ExecFunction(EnableRightOnlyMessage, _ultrasonicNode);

            return !message.Failed;
        }

        public async Task<bool> SetObjectFilter(ushort maxDistanceMillimeters, ushort minDistanceMillimeters, ushort minSignalStrength, byte maxNumberOfObjects)
        {
            // The fixed configuration is sent first and its reply is not checked, so only the
            // filter command decides the result.
            await SendHelper.ExecFunction(SetConfigurationMessage, _ultrasonicNode);

            var function = string.Format(SetObjectFilterMessage, maxDistanceMillimeters, minDistanceMillimeters, minSignalStrength, maxNumberOfObjects);
            var message = await SendHelper.ExecFunction(function, _ultrasonicNode);

            return !message.Failed;
        }

        public async Task<bool> Disable()
        {
            IResponse response = null;
            if (SendHelper.CommandExists("UltrasonicRaw", "SetEnabled", _ultrasonicNode))
            {
                // Uses the same index loop as Enable but with isEnabled:0, including the stop at
                // the first failure and the false result for zero sensors.
                for (var i = 0; i < _numberOfSensors; i++)
                {
                    response = await SendHelper.ExecFunction(string.Format(SetEnableMessage, i, 0), _ultrasonicNode);
                    if (response.Failed)
                    {
                        break;
                    }
                }
            }
            else
            {
                response = await SendHelper.ExecFunction(DisableMessage, _ultrasonicNode);
            }

            return response is { Failed: false };
        }

        public async Task<byte?> GetNumberOfObjects(bool cached = true)
        {
            var objectInCm = await SendHelper.Get<uint?>(GetDistanceMessage, DistanceValue, _mainNode);
            // Treats the combined distance as an object count: 0 and uint.MaxValue mean nothing
            // was seen and give 0, and any other distance gives 1.
            return objectInCm == 0 || objectInCm == uint.MaxValue ? (byte)0 : (byte)1;
        }

        public async Task<uint?> GetDistance(UltrasonicSensorPosition position, bool cached = true)
        {
            uint? distance;
            // With per-index raw distance, the position's index selects the sensor, and an
            // unmapped position logs an error and returns null. Otherwise the position is ignored
            // and the combined main-node distance is returned.
            if (SendHelper.CommandExists("UltrasonicRaw", "GetDistance", _ultrasonicNode))
            {
                if (!SensorPositions.TryGetValue(position, out var sensorIndex))
                {
                    _logger.Error($"Failed to get sensor index for sensor position: {position}");
                    return null;
                }

                distance = await SendHelper.GetNullableUInt32(string.Format(GetDistanceForIndexMessage, sensorIndex), DistanceValue, _ultrasonicNode, false);
            }
            else
            {
                distance = await GetDistance();
            }

            return distance;
        }

        public async Task<uint?> GetDistance(bool cached = true)
        {
            return await SendHelper.Get<uint?>(GetDistanceMessage, DistanceValue, _mainNode);
        }

        public async Task<bool?> GetIsEnabled(bool cached = true)
        {
            return await SendHelper.Get<bool?>(GetEnabledMessage, EnabledValue, _mainNode);
        }

        public async Task<byte?> GetErrorCode(bool cached = true)
        {
            // Prefers the combined error byte when that command exists. Otherwise it reads each
            // sensor's signalError flag in index order, and the first true returns 1 at once. A
            // null flag counts as no error, so the result is 0 unless some sensor reports true.
            if (SendHelper.CommandExists("Ultrasonic", "GetError", _ultrasonicNode))
            {
                return await SendHelper.Get<byte?>(GetErrorMessage, ErrorCodeValue, _ultrasonicNode);
            }

            for (var i = 0; i < _numberOfSensors; i++)
            {
                var hasError = await SendHelper.GetNullableBoolean(string.Format(GetErrorStatusMessage, i), SignalErrorValue, _ultrasonicNode);
                if (hasError == true)
                {
                    return 1;
                }
            }

            return 0;
        }

        public async Task<bool?> GetInErrorState(bool cached = true)
        {
            var errorCode = await GetErrorCode(cached);

            if (errorCode == null)
            {
                return null;
            }

            // Any nonzero code counts as an error, so 3 gives true and 0 gives false.
            return errorCode > 0;
        }

        public async Task<bool?> GetNoObstacleSimulationEnabled()
        {
            // Only sensor index 0 is read, whereas SetNoObstacleSimulation writes every index.
            return await SendHelper.GetNullableBoolean(string.Format(GetSimulationMessage, 0), SimulationValue, _mainNode);
        }

        public async Task<bool> SetNoObstacleSimulation(bool enabled)
        {
            IResponse response = null;
            // Runs on the main node, writing each index in order and stopping at the first
            // failure. With zero sensors, response stays null and the method returns false.
            for (var i = 0; i < _numberOfSensors; i++)
            {
                response = await SendHelper.ExecFunction(string.Format(SetSimulationMessage, i, enabled.ToMessageValue()), _mainNode);
                if (response.Failed)
                {
                    break;
                }
            }

            return response is { Failed: false };
        }

        public async Task<bool> Reset()
        {
            var message = await SendHelper.ExecFunction(ResetMessage, _ultrasonicNode, 2000);

            return !message.Failed;
        }

        public async Task<bool> ConfigureAddress(int address, int distance, int tolerance)
        {
            var message = string.Format(ConfigureAddressMessage, address, distance, tolerance);
            var status = await SendHelper.GetNullableUInt8(message, ConfigureAddressValue, _ultrasonicNode, false, 5000);
            // Only a status of exactly 1 counts as success; null or any other status returns
            // false.
            return status == 1;
        }

        public async Task<int?> GetAddress(UltrasonicSensorPosition position)
        {
            // The index sent here is the numeric value of the position enum, not the
            // SensorPositions lookup used by the other per-sensor methods.
            var message = string.Format(GetSensorAddressMessage, (int)position);
            return (int?)await SendHelper.GetNullableUInt8(message, AddressValue, _ultrasonicNode, false, 5000);
        }

        public async Task<bool> SetSensorGain(int gain)
        {
            var message = string.Format(SetSensorGainMessage, gain);
            return !(await SendHelper.ExecFunction(message, _ultrasonicNode, 2000)).Failed;
        }

        public async Task<bool?> GetIsObjectSensorEnabled()
        {
            return await SendHelper.Get<bool?>(GetObjectSensorEnabledMessage, EnabledValue, _mainNode);
        }

        public async Task<bool?> SetObjectSensorEnabled(bool isEnabled)
        {
            // isEnabled is formatted with ToMessageValue, as in SetNoObstacleSimulation.
            var message = string.Format(SetObjectSensorEnabledMessage, isEnabled.ToMessageValue());
            var response = await SendHelper.ExecFunction(message, _mainNode, 2000);

            return !response.Failed;
        }

        public Task<bool> GetObjectSensorCommandExists()
        {
            // The check runs synchronously, and its result is wrapped in a completed task.
            if (SendHelper.CommandExists("ObjectSensor", "GetEnabled", _mainNode))
            {
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }
    }
}
