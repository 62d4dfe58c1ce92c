/*
 * Reports whether the collision sensor of one configured type has triggered. It reads a single
 * collision byte from real-time sensor data and picks the bit whose index is the sensor type's
 * numeric value. The calibration members return fixed results. Ready state comes from the mower
 * state function supplied at construction.
 */
using System.Collections;
using JalveLor.Robotics.MowerInterface.Cache;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G3;

public class CollisionSensor : ComponentBase, ICollisionSensor, IComponentReady
{
    public CollisionSensor(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper,
        CollisionSensorType collisionSensorType, bool cacheEnabled, TimeSpan expiresAfter) :
        base(sendHelper, cacheEnabled, expiresAfter)
    {
        _collisionSensorType = collisionSensorType;
        _mowerStateFunc = mowerStateFunc;
    }
    
    [CacheInclude] protected byte? Collision { get; set; }


    private const string RealTimeDataMessage = "RealTimeData.GetSensorData()";
    private const string CollisionValue = "collision";

    private readonly CollisionSensorType _collisionSensorType;
    private readonly Func<Task<MowerState>> _mowerStateFunc;

    /// <summary>
    /// Example: a collision byte of 5 (binary 101) with sensor type value 2 gives bit 2, so the
    /// result is true. Type values outside 0 to 7 return false rather than null.
    /// </summary>
    public async Task<bool?> GetIsCollided(bool cached = true)
    {
        var collision = (byte?)await GetPropertyValue(nameof(Collision), RealTimeDataMessage, CollisionValue, null, cached).ConfigureAwait(false);
        if (collision == null)
            return null;

        // A BitArray built from a one-byte array has length 8, and index 0 is the lowest bit.
        var bitArray = new BitArray(new[] { collision.Value });
        if ((int)_collisionSensorType >= 0 && (int)_collisionSensorType < bitArray.Length)
        {
            return bitArray[(int)_collisionSensorType];
        }
        return false;
    }

    public Task<bool?> GetIsCalibrated(bool cached = true)
    {
        return Task.FromResult<bool?>(true);
    }
    
    public Task<bool?> GetIsCalibrating(bool cached = true)
    {
        return Task.FromResult<bool?>(false);
    }

    public Task<bool> Calibrate(bool cached = true)
    {
        return Task.FromResult(true);
    }

    public override async Task RenewCache()
    {
        await RenewCollisionCache().ConfigureAwait(false);
    }
    
    /// <summary>
    /// Always includes Available and adds the Locked flag when the mower state reports locked,
    /// giving Available | Locked.
    /// </summary>
    public async Task<ReadyState> GetReadyState()
    {
        var mowerState = await _mowerStateFunc();
        var readyState = ReadyState.Available;
        if (mowerState.Locked) readyState |= ReadyState.Locked;

        return readyState;
    }

    /// <summary>
    /// A missing collision key clears the cached byte to null. Convert.ToByte throws when the text
    /// is not a number from 0 to 255.
    /// </summary>
    private async Task RenewCollisionCache()
    {
        var realTimeData = await SendHelper.GetAll(RealTimeDataMessage).ConfigureAwait(false);

        if (realTimeData.TryGetValue(CollisionValue, out var collision))
        {
            Collision = Convert.ToByte(collision.Value);
        }
        else
        {
            Collision = null;
        }
    }
}
