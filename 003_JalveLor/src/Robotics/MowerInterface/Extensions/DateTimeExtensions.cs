using System;

namespace JalveLor.Robotics.MowerInterface.Extensions
{
    /// <summary>
    /// Conversions between DateTime and the Unix seconds the mower and the cloud use.
    /// </summary>
    public static class DateTimeExtensions
    {
        public static DateTime ToDateTime(this uint unixTimeStamp)
        {
            return ConvertFromUnixTimeStamp(unixTimeStamp);
        }

        public static DateTime ToDateTime(this int unixTimeStamp)
        {
            return ConvertFromUnixTimeStamp(unixTimeStamp);
        }

        /// <summary>
        /// Whole seconds since 1970-01-01; a local time is taken to UTC first, an unspecified one counts as UTC.
        /// </summary>
        public static long ConvertToUnixTimeStamp(this DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
            return (long)Math.Floor((utc - DateTime.UnixEpoch).TotalSeconds);
        }

        public static int ToUnixTimeStamp(this DateTime dateTime)
        {
            return (int)dateTime.ConvertToUnixTimeStamp();
        }

        /// <summary>
        /// The UTC time of the given Unix seconds.
        /// </summary>
        public static DateTime ConvertFromUnixTimeStamp(long unixTimeStamp)
        {
            return DateTime.UnixEpoch.AddSeconds(unixTimeStamp);
        }

        /// <summary>
        /// A nine digit serial number starts with the production year (two digits) and week (two digits),
        /// e.g. 192900123 was made in week 29 of 2019; the date is the first day of that week.
        /// </summary>
        public static DateTime ToProductionDate(this uint serialNumber)
        {
            var year = 2000 + (int)(serialNumber / 10000000);
            var week = (int)(serialNumber / 100000 % 100);
            return new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddDays(7 * (week - 1));
        }
    }
}
