/*
 * Builds the board UIDs that identify a mower. CreateFromMowerBoardCollection fills only the four
 * board UIDs. Serialnumber and HId stay null, and DefaultValueHandling.Ignore then leaves them out
 * of the serialized JSON.
 */
using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.DeviceInformation
{
    public class Fingerprint
    {
        /// <summary>
        /// DefaultValueHandling.Ignore applies to each of these properties, so a null value is not
        /// written out at all.
        /// </summary>
        [JsonProperty("serialnumber", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Serialnumber { get; set; }
        
        [JsonProperty("mmiboarduid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MmiBoardUId { get; set; }
        
        [JsonProperty("comboarduid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ComboardUId { get; set; }
        
        [JsonProperty("usboarduid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string UltrasonicBoardUId { get; set; }
        
        [JsonProperty("mainboarduid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string MainBoardUId { get; set; }
        
        [JsonProperty("hid", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string HId { get; set; }

        /// <summary>
        /// Asks the collection for each board and passes it to GetUidOrDefault. A board with no
        /// usable serial therefore gives no UID key in the output.
        /// </summary>
        public static Fingerprint CreateFromMowerBoardCollection(MowerBoardCollection mowerBoardCollection)
        {
            var fingerprint = new Fingerprint
            {
                MmiBoardUId = GetUidOrDefault(mowerBoardCollection.GetMmiBoard()),
                ComboardUId = GetUidOrDefault(mowerBoardCollection.GetComBoard()),
                UltrasonicBoardUId = GetUidOrDefault(mowerBoardCollection.GetUltrasonicBoard()),
                MainBoardUId = GetUidOrDefault(mowerBoardCollection.GetMainBoard())
            };
            return fingerprint;
        }
        
        /// <summary>Gets the serial number, when available, to the given mower board</summary>
        private static string GetUidOrDefault(MowerBoard mowerBoard)
        {
            // If no board is set or the serial number is set to 0, return nothing
            if (mowerBoard == null || mowerBoard.SerialNumber == 0)
            {
                // A missing board and a board with serial number 0 are treated alike: both give
                // null, so no UID key is written.
                return null;
            }
            // A board with a serial number other than 0 passes its UId through unchanged, even if
            // that UId is itself null.
            return mowerBoard.UId;
        }
    }
}
