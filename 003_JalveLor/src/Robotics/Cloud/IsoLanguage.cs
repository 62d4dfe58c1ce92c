/*
 * Parses a flat JSON object into code/country pairs, one per property, in the object's property
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using Newtonsoft.Json.Linq;

namespace JalveLor.Robotics.Cloud
{
    public class IsoLanguage
    {
        private IsoLanguage(string code, string country)
        {
            Country = country;
            Code = code;
        }

        public string Country { get; }

        public string Code { get; }

        public static IsoLanguage[] Parse(string json)
        {
            JObject jObject = JObject.Parse(json);

            var output = new List<IsoLanguage>();
            foreach (var property in jObject)
            {
                // The property name becomes Code and the value's text becomes Country, e.g.
                // {"en":"English"} yields Code "en", Country "English".
                output.Add(new IsoLanguage(property.Key, property.Value.ToString()));
            }

            return output.ToArray();
        }
    }
}
