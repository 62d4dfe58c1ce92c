using Newtonsoft.Json.Linq;

namespace JalveLor.RalretraServer.Json;

public static class Extensions
{
    /// <summary>
    /// Returns the token as T, or throws RalretraServerParseException naming the key whose value had another JSON type.
    /// </summary>
    public static T CastOrThrow<T>(this JToken token, string name) where T : JToken
    {
        if (token is T cast)
        {
            return cast;
        }

        throw new RalretraServerParseException($"Expected {name} to be a {typeof(T).Name}, was {token?.Type.ToString() ?? "null"}");
    }
}
