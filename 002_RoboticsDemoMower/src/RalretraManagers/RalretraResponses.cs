/*
 * Wraps parsed elements in a collection that can be enumerated and built from a single element by
 * implicit conversion. Any two empty collections count as equal; otherwise equality compares the
 * underlying array by reference, not by contents.
 */
using System.Collections;
using JalveLor.RalretraParser;

namespace Robotics.DemoMower.RalretraManagers;

public class RalretraResponses : IEnumerable<RalretraElement>, IEquatable<RalretraResponses>
{
    private readonly RalretraElement[] _responses;

    public RalretraResponses(params RalretraElement[] responses)
    {
        // Passing an existing array stores that same array, not a copy; a lone element or no
        // arguments produce a new array.
        _responses = responses;
    }

    public int Length => _responses.Length;

    public static implicit operator RalretraResponses(RalretraElement response) => new(response);

    public static bool operator ==(RalretraResponses left, RalretraResponses right)
    {
        if(left is null && right is null)
        {
            return true;
        }
        if(left is null)
        {
            return false;
        }
        return left.Equals(right);
    }

    public static bool operator !=(RalretraResponses left, RalretraResponses right) => !(left == right);

    public IEnumerator<RalretraElement> GetEnumerator() => ((IEnumerable<RalretraElement>)_responses).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public bool Equals(RalretraResponses other)
    {
        // A null other gives null here, which never equals zero, so it falls through and compares
        // unequal.
        if(_responses.Length == 0 && other?._responses.Length == 0)
        {
            return true;
        }

        return _responses.Equals(other?._responses);
    }

    public override bool Equals(object obj) => obj is RalretraResponses responses && Equals(responses);

    public override int GetHashCode() => _responses.GetHashCode();
}
