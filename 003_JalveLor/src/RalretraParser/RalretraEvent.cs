/*
 * Holds an event's family, name, parameters, protocol entries, source object and tags. The
 * constructor sets all of them once, and the setters are private. Public members expose read-only
 * views, while IRalretraModelEntry gets mutable list and dictionary copies. Identity is Family
 * plus Name only, compared ordinally, and a "Family.Name" string also counts as equal.
 */
using System.Collections.Generic;
using System;
using System.Linq;
namespace JalveLor.RalretraParser
{
  public class RalretraEvent: IRalretraEvent, IRalretraModelEntry
  {
    public RalretraEvent(string family, string command, IReadOnlyDictionary<string, RalretraArgument> parameters, IReadOnlyDictionary<string, string> protocol, object source, IEnumerable<string> tags) {
      Name = command;
      Family = family;
      Parameters = parameters;
      Protocol = protocol;
      Source = source;
      Tags = tags;
    }

    /// <inheritdoc />
    public IEnumerable<string> Tags { get; private set; }

    /// <inheritdoc />
    public string Name { get; private set; }

    /// <inheritdoc />
    public string Family { get; private set; }

    /// <inheritdoc />
    public IReadOnlyDictionary<string, RalretraArgument> Parameters { get; private set; }

    /// <inheritdoc />
    public IReadOnlyDictionary<string, string> Protocol { get; private set; }

    /// <inheritdoc />
    public object Source { get; private set; }

    /// <summary>
    /// Explicit members give IRalretraModelEntry new list and dictionary copies; a null source gives
    /// null.
    /// </summary>
    List<string> IRalretraModelEntry.Tags => Tags?.ToList();

    /// <summary>
    /// Each access builds a new dictionary, so edits to it do not reach this event.
    /// </summary>
    Dictionary<string, string> IRalretraModelEntry.Protocol => Protocol?.ToDictionary(p => p.Key, p => p.Value);

    /// <summary>
    /// Copies the parameter map into a new dictionary on each access, but the argument objects
    /// themselves are shared.
    /// </summary>
    public Dictionary<string, RalretraArgument> OutParameters => Parameters?.ToDictionary(p => p.Key, p => p.Value);

    public string FamilyAndName => Family + "." + Name;

    public override bool Equals(object obj)
    {
      if (obj is RalretraEvent)
      {
        var otherRalretraEvent = (RalretraEvent)obj;
        return
          string.Compare(this.Family, otherRalretraEvent.Family, StringComparison.Ordinal) == 0
          &&
          string.Compare(this.Name, otherRalretraEvent.Name, StringComparison.Ordinal) == 0;
      }
      else if (obj is string)
      {
        // Family "A" with Name "B" equals the string "A.B".
        return string.Compare(Family + "." + Name, obj as string, StringComparison.Ordinal) == 0;
      }

      return false;
    }

    public override int GetHashCode()
    {
      return this.Family.GetHashCode() + this.Name.GetHashCode();
    }

    public override string ToString()
    {
      return Family + "." + Name;
    }
  }
}
