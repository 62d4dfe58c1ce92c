/*
 * Plain value type grouping a link's type id, name, link id and parser model.
 */
using JalveLor.RalretraParser;

namespace JalveLor.Linking;

public struct LinkDescriptor
{
	public int TypeId { get; set; }
	public string Name { get; set; }
	public uint LinkId { get; set; }
	public RalretraModel Model { get; set; }
}
