/*
 * JSON holder for the pncs string list; it stays null when the key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalveLor.Bundle
{
    public class External
    {
        [JsonProperty("pncs")]
        public IList<string> Pncs { get; set; }
    }
}
