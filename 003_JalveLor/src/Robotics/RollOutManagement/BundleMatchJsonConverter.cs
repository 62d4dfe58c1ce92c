/*
 * Turns a JSON bundle selection answer into a BundleMatch subclass, for BundleMatch and every type
 * derived from it, as CanConvert shows. It only reads: CanWrite is false and WriteJson throws.
 * ReadJson loads the whole object first and reads every field any subclass might need. It then
 * lets matchType pick the constructor, which gets just the fields that subclass keeps.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalveLor.Bundle;

namespace JalveLor.Robotics.RollOutManagement
{
    /// <summary>
    /// Reads a bundle selection answer into the <see cref="BundleMatch"/> subclass its "matchType"
    /// names: Fallback, Branch, BaseBranch, SerialNumber, ProductNumber or ProductionDate.
    /// </summary>
    public class BundleMatchJsonConverter : JsonConverter
    {
        /// <summary>
        /// With false, Json.NET never calls WriteJson and writes a BundleMatch by its default
        /// serialization of the [JsonProperty] members, which leaves out matchType.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(BundleMatch).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            JObject match = JObject.Load(reader);
            // A missing "bundle" gives a match with a null Bundle rather than an error. A missing
            // groupName or branchName likewise becomes null.
            var bundle = match["bundle"]?.ToObject<RalretraBoxBundleModel>(serializer);
            string matchType = (string)match["matchType"];
            string groupName = (string)match["groupName"];
            string branchName = (string)match["branchName"];
            // A missing selectionType becomes Explicit. For example,
            // {"matchType":"SerialNumber","groupName":"A"} reads as a SerialNumberBundleMatch for
            // group A with Explicit.
            var selectionType = match["selectionType"]?.ToObject<BundleMatchSelectionType>(serializer) ?? BundleMatchSelectionType.Explicit;

            switch (matchType)
            {
                case "Fallback":
                    return new FallbackBundleMatch(bundle);
                case "Branch":
                    return new BranchBundleMatch(branchName, bundle);
                case "BaseBranch":
                    return new BaseBranchBundleMatch(branchName, bundle);
                case "SerialNumber":
                    return new SerialNumberBundleMatch(groupName, selectionType, bundle);
                case "ProductNumber":
                    return new ProductNumberBundleMatch(groupName, selectionType, bundle);
                case "ProductionDate":
                    return new ProductionDateBundleMatch(groupName, selectionType, bundle);
                // The comparison is case-sensitive, so "branch" throws here, as does a missing
                // matchType.
                default:
                    throw new JsonSerializationException($"Unknown bundle match type '{matchType}'");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("Bundle matches are only read");
        }
    }
}
