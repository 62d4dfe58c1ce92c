/*
 * Holds two strings: a value and a description of it.
 */
namespace JalveLor.RalretraParser;

public struct ArgumentValue
{
    public string Value { get; set; }
    public string Description { get; set; }
}
