using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
///     An interface into the loop sensors of a mower
/// </summary>
public interface ILoopSensor : IComponentReady
{
    /// <summary>
    ///     Availability of true signal. Ok (>=20), Channel A0 signal strength.
    /// </summary>
    public Task<byte?> GetSignalQuality(bool cached = true);

    /// <summary>
    ///     Signal strength Channel A0 (sampled as A0 + i)
    /// </summary>
    /// <returns>The A0 signal strength</returns>
    public Task<short?> GetA0Signal(bool cached = true);

    /// <summary>
    ///     Signal strength Channel N (sampled as N + i)
    /// </summary>
    /// <returns>The N signal strength</returns>
    public Task<short?> GetNSignal(bool cached = true);

    /// <summary>
    ///     Signal strength of channel 1010 (sampled as A0 - i)
    /// </summary>
    /// <returns>The signal strength of channel 1010</returns>
    public Task<short?> GetFSignal(bool cached = true);

    /// <summary>
    ///     Signal strength Helper wire pair 1 (HP1=G1) Channel Src+ (sampled as G1 + i)
    /// </summary>
    /// <returns>The signal strength of the Src+ channel</returns>
    public Task<short?> GetG1Signal(bool cached = true);

    /// <summary>
    ///     Signal strength Helper wire pair 2 (HP2=G2) Channel Src- (sampled as G2 + i)
    /// </summary>
    /// <returns>The signal strength of the Src- channel</returns>
    public Task<short?> GetG2Signal(bool cached = true);

    /// <summary>
    ///     Signal strength Helper wire pair 3 (HP3=G3) Channel Src0 (sampled as G3 + i)
    /// </summary>
    /// <returns>The Signal strength of the Src0 channel</returns>
    public Task<short?> GetG3Signal(bool cached = true);

    /// <summary>
    ///     Activates the loop sensor
    /// </summary>
    public Task<bool> Activate();
}
