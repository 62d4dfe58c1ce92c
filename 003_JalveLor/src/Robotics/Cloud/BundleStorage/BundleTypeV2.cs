using JalveLor.Bundle;

namespace JalveLor.Robotics.Cloud.BundleStorage;

/// <summary>
/// A bundle type as the v2 bundle storage answers subscription calls with it.
/// </summary>
public class BundleTypeV2 : BundleType
{
}
