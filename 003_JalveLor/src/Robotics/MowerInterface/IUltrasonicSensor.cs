using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Most getters take cached = true by default and return null when no value is available.
    /// </summary>
    public interface IUltrasonicSensor
    {
        IComponentInfo ComponentInfo { get; }

        /// <summary>
        /// Marked obsolete with error = true, so any call fails to compile.
        /// </summary>
        [System.Obsolete("This method is obsolete use Enable instead", true)]
        Task<bool> EnableBoth();

        [System.Obsolete("This method is obsolete use EnableSensor instead", true)]
        Task<bool> EnableLeftOnly();

        [System.Obsolete("This method is obsolete use EnableSensor instead", true)]
        Task<bool> EnableRightOnly();

        /// <summary>
        /// Enables the specified ultrasonic sensor (and disables all other).
        /// </summary>
        /// <param name="position">The position/side of the sensor that shall be enabled.</param>
        /// <returns><see langword="true"/> on success otherwise <see langword="false"/>.</returns>
        Task<bool> EnableSensor(UltrasonicSensorPosition position);

        /// <summary>
        /// Enables both ultrasonic sensors.
        /// </summary>
        /// <returns><see langword="true"/> on success otherwise <see langword="false"/>.</returns>
        Task<bool> Enable();

        /// <summary>
        /// Distances are in millimetres; callers keep the minimum no greater than the maximum.
        /// </summary>
        Task<bool> SetObjectFilter(ushort maxDistanceMillimeters, ushort minDistanceMillimeters, ushort minSignalStrength, byte maxNumberOfObjects);

        Task<bool> Disable();

        /// <summary>
        /// Null means no value could be read.
        /// </summary>
        Task<byte?> GetNumberOfObjects(bool cached = true);

        /// <summary>
        /// The default cached = true may return a stored value rather than a fresh reading.
        /// </summary>
        Task<uint?> GetDistance(UltrasonicSensorPosition position, bool cached = true);

        /// <summary>
        /// The smallest of left and right distance value is returned.
        /// </summary>
        Task<uint?> GetDistance(bool cached = true);

        Task<bool?> GetIsEnabled(bool cached = true);

        Task<byte?> GetErrorCode(bool cached = true);

        Task<bool?> GetInErrorState(bool cached = true);

        Task<bool?> GetNoObstacleSimulationEnabled();

        Task<bool> SetNoObstacleSimulation(bool enabled);

        Task<bool> Reset();

        /// <summary>
        /// Address, distance and tolerance are passed through as plain ints.
        /// </summary>
        Task<bool> ConfigureAddress(int address, int distance, int tolerance);

        /// <summary>
        /// Returns null when the address for the position cannot be read.
        /// </summary>
        Task<int?> GetAddress(UltrasonicSensorPosition position);

        Task<bool> SetSensorGain(int gain);

        Task<bool?> GetIsObjectSensorEnabled();

        /// <summary>
        /// Returns a nullable bool, unlike the other setters, so null is a third outcome.
        /// </summary>
        Task<bool?> SetObjectSensorEnabled(bool enabled);

        /// <summary>
        /// Reports whether the object sensor command is present, so callers can check it before the
        /// two methods above.
        /// </summary>
        Task<bool> GetObjectSensorCommandExists();
    }
}
