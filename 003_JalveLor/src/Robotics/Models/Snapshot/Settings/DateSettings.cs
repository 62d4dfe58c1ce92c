using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Settings
{
    /// <summary>
    /// Holds only the date display order; the other date fields in the snapshot are not mapped
    /// here.
    /// </summary>
    public class DateSettings
    {
        /// <summary>
        /// Gets year-month-date format (0: YMD, 1: DMY, 2: MDY)
        /// </summary>
        [JsonProperty("dateTimeFormat")]
        public int DateTimeFormat { get; set; }
    }
}
