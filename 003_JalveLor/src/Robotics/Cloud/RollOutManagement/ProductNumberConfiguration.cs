/*
 * Carries a settable sequence of product number strings for configuration.
 */
using System.Collections.Generic;

namespace JalveLor.Robotics.Cloud.RollOutManagement;

public class ProductNumberConfiguration
{
    public IEnumerable<string> ProductNumbers { get; set; }
}
