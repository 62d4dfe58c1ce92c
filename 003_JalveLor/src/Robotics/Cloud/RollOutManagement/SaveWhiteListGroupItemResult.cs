/*
 * Reports whether saving a whitelist group worked, and returns the saved item on success.
 */
namespace JalveLor.Robotics.Cloud.RollOutManagement
{
    public class SaveWhiteListGroupItemResult
    {
        public bool Success { get; set; }
        public WhiteListGroupItem SavedItem { get; set; }

        public static SaveWhiteListGroupItemResult CreateSuccessResult(WhiteListGroupItem item)
        {
            return new SaveWhiteListGroupItemResult
            {
                Success = true,
                SavedItem = item
            };
        }

        /// <summary>
        /// The failure result carries a null SavedItem, so Success has to be checked before the
        /// item is used.
        /// </summary>
        public static SaveWhiteListGroupItemResult CreateFailureResult()
        {
            return new SaveWhiteListGroupItemResult
            {
                Success = false,
                SavedItem = null
            };
        }
    }
}
