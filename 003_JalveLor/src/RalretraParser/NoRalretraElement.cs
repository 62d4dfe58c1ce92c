/*
 * Marks an empty element. It reports IsEmpty, starts silent with an undefined response result, and
 * returns itself when cloned.
 */
using Newtonsoft.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalveLor.RalretraParser;

public sealed class NoRalretraElement : RalretraElement
{
    public NoRalretraElement()
    {
        ResponseResult = ResponseResult.Undefined;
        Silent = true;
    }

    public override bool IsEmpty => true;

    public override RalretraElement CloneElement()
    {
        return this;
    }
}
