using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace JalveLor.Watches
{
    /// <summary>
    ///     Serializable model to export/import watches as a list in JSON formats. References to
    ///     known nodes in the protocol are converted to WatchNodeModel
    /// </summary>
    public class WatchModels
    {
        /// <summary>
        /// Null properties are omitted from the written JSON.
        /// </summary>
        private static readonly JsonSerializerSettings _settings = new()
                                                                     {
                                                                       NullValueHandling = NullValueHandling.Ignore
                                                                     };

        /// <summary>
        /// A document without a "Watches" array fails to deserialize rather than producing a null
        /// list.
        /// </summary>
        [JsonProperty("Watches", Required = Required.Always)]                                                      
        public WatchModel[] Watches { get; private set; }

        /// <summary>
        ///     Convert a set of watches into a serializable format.
        /// </summary>
        /// <param name="watches"></param>
        /// <returns></returns>
        public static WatchModels FromWatches(IEnumerable<IWatch> watches)
        {
            // Each watch supplies its own model, so node lookup and the node-name rules happen
            // there, not here; an empty sequence gives an empty array.
            return new WatchModels { Watches = watches.Select(w => w.WatchModel).ToArray() };
        }

        /// <summary>
        ///     De-serialize a collection of watches
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static WatchModels FromJson(string json)
        {
            // Returns null for an input of "null" and throws for malformed JSON or a missing
            // "Watches" key.
            return JsonConvert.DeserializeObject<WatchModels>(json);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented, _settings);
        }
    }
}
