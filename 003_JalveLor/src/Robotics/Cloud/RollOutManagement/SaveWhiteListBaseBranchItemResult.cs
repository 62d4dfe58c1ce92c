/*
 * Pairs a success flag with the saved base-branch item; the two factories set SavedItem only on
 * success and leave it null on failure, though both setters stay public.
 */
namespace JalveLor.Robotics.Cloud.RollOutManagement;

public class SaveWhiteListBaseBranchItemResult
{
    public bool Success { get; set; }
    public WhiteListBaseBranchItem? SavedItem { get; set; }

    public static SaveWhiteListBaseBranchItemResult CreateSuccessResult(WhiteListBaseBranchItem item)
    {
        return new SaveWhiteListBaseBranchItemResult { Success = true, SavedItem = item };
    }

    public static SaveWhiteListBaseBranchItemResult CreateFailureResult()
    {
        return new SaveWhiteListBaseBranchItemResult { Success = false, SavedItem = null };
    }
}
