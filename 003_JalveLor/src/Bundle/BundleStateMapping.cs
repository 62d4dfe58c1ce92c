/*
 * Maps each of the six BundleState values one-to-one onto the CorrectOrderBundleState of the same
 * name.
 */
using System.Collections.Generic;

namespace JalveLor.Bundle;

public class BundleStateMapping
{
    /// <summary>
    /// Reading a state that has no entry through the indexer throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<BundleState, CorrectOrderBundleState> BundleStateMapper = new()
    {
        { BundleState.New, CorrectOrderBundleState.New },
        { BundleState.InternalTest, CorrectOrderBundleState.InternalTest },
        { BundleState.Verification, CorrectOrderBundleState.Verification },
        { BundleState.Beta, CorrectOrderBundleState.Beta },
        { BundleState.Released, CorrectOrderBundleState.Released },
        { BundleState.Removed, CorrectOrderBundleState.Removed }
    };
}
