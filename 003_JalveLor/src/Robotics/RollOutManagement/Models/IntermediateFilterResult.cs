/*
 * Obsolete match result that still holds bundle ids. ConvertToFilterResult resolves it against the
 * full bundle list into a FilterResult carrying the same match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveLor.Bundle;

namespace JalveLor.Robotics.RollOutManagement.Models
{
    [Obsolete]
    public class IntermediateFilterResult
    {
        public WhiteListMatch WhiteListMatch { get; set; }

        public List<string> BundleIds { get; set; }

        public FilterResult ConvertToFilterResult(
            IEnumerable<RalretraBoxBundleModel> allBundles
        )
        {
            var filterResult = new FilterResult
            {
                WhiteListMatch = WhiteListMatch,
                Bundles = new List<RalretraBoxBundleModel>()
            };

            // A match locked on a state selects every bundle in that state and ignores BundleIds.
            // A lock without a state falls back to the id list.
            if (WhiteListMatch.IsLockedOnState && WhiteListMatch.BundleState != null)
            {
                var selectedBundles = allBundles
                    .Where(b => b.State == WhiteListMatch.BundleState)
                    .ToList();
                filterResult.Bundles.AddRange(selectedBundles);
            }
            else
            {
                // The output keeps the order of allBundles, and a bundle that appears twice in
                // allBundles is added twice.
                foreach (var bundle in allBundles)
                {
                    if (BundleIds.Contains(bundle.Id))
                    {
                        filterResult.Bundles.Add(bundle);
                    }
                }
            }

            return filterResult;
        }
    }
}
