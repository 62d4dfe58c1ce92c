/*
 * Holds nullable Key, Value and Get strings. Clone copies all three into a new instance.
 */
namespace JalveLor.RalretraParser
{
  public class RalretraDictionary {
    public string Key { get; set; } = null;
    public string Value { get; set; } = null;
    public string Get { get; set; } = null;

    public RalretraDictionary Clone() {
      return new RalretraDictionary {
        Key = this.Key,
        Value = this.Value,
        Get = this.Get
      };
    }
  }
}
