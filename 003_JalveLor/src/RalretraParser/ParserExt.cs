/*
 * Wraps any IParser in a PassThroughMinimalParser for use as IMinimalParser.
 */
using JalveLor.Robotics;

namespace JalveLor.RalretraParser;

public static class ParserExt
{
    public static IMinimalParser AsMinimalParser(this IParser parser) => new PassThroughMinimalParser(parser);
}
