/*
 * Result holding a list of parsed attributes together with a model that can render itself for
 * display.
 */
namespace JalveLor.NativeAttributes.Models;

using System.Collections.Generic;
using JalveLor.RalretraParser;

public class NativeAttributeGetResult : BaseResult
{
    public List < RalretraAttribute > Items { get; set; }

    public IDynamicModel Model { get; set; }
}
