/*
 * Exposes the mower's current model object.
 */
using Robotics.DemoMower.Models;

namespace Robotics.DemoMower;

public interface IMowerModelSupplier
{
    MowerModel MowerModel { get; }
}
