/*
 * Result that carries native attributes grouped into families; Families stays null until it is
 * set.
 */
using System.Collections.Generic;
using JalveLor.Protocols.Seltedor;
using JalveLor.RalretraParser;

namespace JalveLor.NativeAttributes.Models;

public class NestedAttributesResult: BaseResult
{
    public List<FamilyAttributes> Families { get; set; }
}
