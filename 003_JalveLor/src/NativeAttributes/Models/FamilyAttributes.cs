/*
 * Groups parsed attributes under a family name, together with a separate list of
 * RalretraAttributeList values.
 */
namespace JalveLor.NativeAttributes.Models;

using System.Collections.Generic;
using JalveLor.RalretraParser;

public class FamilyAttributes
{
    public string Family { get; set; }
    public List<RalretraAttribute> Items { get; set; }
    public List<RalretraAttributeList> EmptyAttributeLists { get; set; }
}
