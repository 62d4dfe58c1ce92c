using System.Collections.Generic;
using JalveLor.TestSuite;

namespace JalveLor.RalretraScripting;

/// <summary>
/// The bundle's asserts and globals as the script sees them (ralretraAsserts): an assert is
/// checked by name, for example ralretraAsserts.Check("batteryVoltage", value).
/// </summary>
public class RalretraAsserts
{
    private readonly Dictionary<string, IAssert> _asserts;
    private readonly Dictionary<string, object> _globals;

    public RalretraAsserts(Dictionary<string, IAssert> asserts, Dictionary<string, object> globals)
    {
        _asserts = asserts;
        _globals = globals;
    }

    /// <summary>
    /// An unknown name throws KeyNotFoundException, which the script sees as KeyError.
    /// </summary>
    public IAssert this[string name] => _asserts[name];

    public void Check(string name, object value)
    {
        _asserts[name].Check(value);
    }

    public object Global(string key)
    {
        return _globals[key];
    }
}
