/*
 * A named group of language strings, read from the name and languages JSON keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Bundle
{
    public class LanguageGroup
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("languages")]
        public IList<string> Languages { get; set; }
    }
}
