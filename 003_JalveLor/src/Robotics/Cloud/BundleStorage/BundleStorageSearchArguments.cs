/*
 * Builds the query string for a bundle search: count and filterEmbeddedArtifacts always come
 * first, then type when it is non-empty and one states entry per state.
 */
using System.Collections.Generic;
using JalveLor.Bundle;

namespace JalveLor.Robotics.Cloud.BundleStorage
{
    public class BundleStorageSearchArguments
    {
        public const int DefaultBundlesCount = 50;

        public string BundleType { get; set; } = string.Empty;

        public int Count { get; set; } = DefaultBundlesCount;

        public BundleState[] BundleStates { get; set; }

        public bool FilterEmbeddedArtifacts { get; set; } = true;

        public string GetFormattedUrlArguments()
        {
            // bool.ToString yields capitalized text, so the defaults give
            // "?count=50&filterEmbeddedArtifacts=True".
            var arguments = new List<string>
            {
                $"count={Count}",
                $"filterEmbeddedArtifacts={FilterEmbeddedArtifacts}"
            };
            if (!string.IsNullOrEmpty(BundleType))
                arguments.Add("type=" + BundleType);

            if (BundleStates != null && BundleStates.Length > 0)
            {
                foreach (var state in BundleStates)
                    arguments.Add($"states={state}");
            }

            return "?" + string.Join("&", arguments);
        }
    }
}
