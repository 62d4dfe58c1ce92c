using System.Collections.Generic;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// One attribute of a configuration: Values maps parameter names to their text values, and
    /// UseGetter selects the getter (read-back) rather than the setter.
    /// </summary>
    public class ConfigItem
    {
        public string Family { get; set; }
        public string Name { get; set; }
        public string Index { get; set; }
        public bool UseGetter { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }
}
