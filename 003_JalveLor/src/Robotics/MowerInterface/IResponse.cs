using System.Collections.Generic;

namespace JalveLor.Robotics.MowerInterface;

/// <summary>
/// A response is a map from field name to ResponseValue; check Failed first, because it can be set
/// even when communication with the mower works.
/// </summary>
public interface IResponse : IDictionary<string, ResponseValue>
{
    /// <summary>
    ///     Gets whether the response has failed, on mowers this is a call to a CAN Node, which can fail even if communications
    ///     with the mower
    ///     are working.
    /// </summary>
    /// <value>true if the call has failed, false otherwise</value>
    public bool Failed { get; set; }
}
