/*
 * String-keyed store of JObject values; Set reports its outcome as a bool.
 */
using Newtonsoft.Json.Linq;

namespace JalveLor.Robotics.Cloud
{
    public interface IJsonCache
    {
        JObject Get(string id);
        bool Set(string id, JObject value);
    }
}
