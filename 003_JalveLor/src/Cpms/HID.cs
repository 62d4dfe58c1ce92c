using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace JalveLor.Cpms
{
    /// <summary>
    /// Basic class to parse and validate HID's, also allows formatted output via the ToString override. 
    /// </summary>
    /// <remarks>Also exposed is a CalculateChecksum static method for the more adverturous</remarks>
    public class HID
    {
        /// <summary>
        /// Groups in order: 9-digit article number, 3-char FFL, year 2000-9999, week 00-53, weekday
        /// 1-7 with 7 meaning Sunday, 5-digit sequence, one check digit. That is 25 characters, so
        /// the check digit sits at index 24.
        /// </summary>
        public const string HidPattern = "^(\\d{9})([A-Z0-9]{3})([2-9][0-9]{3})([0-4][0-9]|5[0-3])([1-7])(\\d{5})(\\d)$";

        // backing store items
        private string _ffl = "000";
        /// <summary>
        /// Defaults keep ToString from failing on a new instance, since ToHID needs 24 characters
        /// before it can compute the checksum.
        /// </summary>
        private string _articleNumber = "000000000";
        private int _year;
        private int _week;
        private int _sequence;

        //public properties
        /// <summary>
        /// Property for the CRC portion of the HID
        /// </summary>
        /// <remarks>will be calculated as required</remarks>
        public int Checksum { get { string hid = ToHID(this); return hid[hid.Length - 1] - '0'; } }

         /// <summary>
         /// Property for the day of the week part of the HId
         /// </summary>
        public DayOfWeek Day { get; set; }

        /// <summary>
        /// Property gets or sets the week portion of this instance.
        /// </summary>
        /// <value>The value must be between 1 and 53, otherwise an exception is thrown.</value>
        public int Week
        {
            get { return _week; }
            set
            {
                // The pattern accepts week 00, but this setter rejects 0, so Parse throws on such
                // a string instead of returning false from the match.
                if (value < 1 || value > 53)
                    throw new ArgumentOutOfRangeException("value", "Week must be greater than zero and less then 54");
                _week = value;
            }
        }
        /// <summary>
        /// Property gets or sets the year portion of this instance.
        /// </summary>
        /// <value>The value must be between 2000 and 9000, otherwise an exception is thrown.</value>
        public int Year
        {
            get { return _year; }
            set
            {
                // The pattern allows years up to 9999, but this setter caps them at 9000. Parsing
                // a year above 9000 therefore throws here.
                if (value < 2000 || value > 9000)
                    throw new ArgumentOutOfRangeException("value", "Year must be equal or greater to 2000 and less then 9000");
                _year = value;
            }
        }

        /// <summary>
        /// The Add portion of the string (A 9 digit numeric in string format)
        /// </summary>
        /// <value>a 9 digit numeric in string format</value>
        public string ArticleNumber
        {
            get { return _articleNumber; }
            set { SetProperty(ref _articleNumber, value, @"^\d{9}$"); }
        }

        /// <summary>
        /// The FFL portion of the string
        /// </summary>
        /// <value>an alpha numberic 3 digit string</value>
        public string FFL
        {
            get { return _ffl; }
            set { SetProperty(ref _ffl, value, @"^[A-Z0-9]{3}$"); }
        }

        /// <summary>
        /// Sequence number of this instance.
        /// </summary>
        /// <value>The value should be between 0 and 99999, otherwise an exception is thrown.</value>
        public int SequenceNumber
        {
            get { return _sequence; }
            set
            {
                // Range 0..99999 matches the five-digit sequence field, so PadLeft(5) never has to
                // cut anything off.
                if (value < 0 || value > 99999)
                    throw new ArgumentOutOfRangeException("value", string.Format("Sequence number must be greater then -1 and less then 10000, was {0}", value));
                _sequence = value;
            }
        }

        //type converters
        /// <summary>
        /// Performs an implicit conversion from <see cref="JalveLor.Cpms.HID"/> to <see cref="System.String"/>.
        /// </summary>
        /// <param name="hid">The <see cref="JalveLor.Cpms.HID"/> instance.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator string(HID hid)
        {
            // A null HID becomes an empty string, never null.
            return (hid?.ToString()) ?? "";
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="System.String"/> to <see cref="JalveLor.Cpms.HID"/>.
        /// </summary>
        /// <param name="hid">The hid.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator HID(string hid)
        {
            // Throws for null, malformed or bad-checksum strings, because Parse runs with the CRC
            // check switched on.
            return Parse(hid);
        }

        //comparison operators (for convenience)
        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The RHS.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(HID lhs, HID rhs)
        {
            // A null left side compares equal only to a null right side, so a check like
            // `hid == null` works as expected.
            if (lhs is null)
                return rhs is null;

            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="lhs">The LHS.</param>
        /// <param name="rhs">The RHS.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(HID lhs, HID rhs)
        {
            if (lhs is null)
                return !(rhs is null);

            return !lhs.Equals(rhs);
        }

        //static public utility functions
        /// <summary>
        /// Determines the specified <paramref name="value"/> is a valid HID.
        /// </summary>
        /// <param name="value">The hid string to parse and validate</param>
        /// <returns>true if the string is valid, otherwise false.</returns>
        public static bool IsHid(string value)
        {
            if (string.IsNullOrWhiteSpace((value)))
                return false;

            // first check the format.
            if (!Regex.Match(value, HidPattern).Success)
                return false;

            // look at the expected and calculated crc values
            var actual = value[24] - 0x30;
            var expected = CalculateChecksum(value);

            return (actual == expected);
        }

        /// <summary>
        /// Tries the parse.
        /// </summary>
        /// <param name="value">The hid string to parse</param>
        /// <param name="hid">The hid.</param>
        /// <param name="skipCrcCheck">if set to <c>true</c> [skip CRC check].</param>
        /// <returns></returns>
        public static bool TryParse(string value, out HID hid, bool skipCrcCheck = false)
        {
            hid = null;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            // A query-string form such as "...HID=value&..." is reduced to the value before
            // matching. IsHid does not do this step.
            value = GetHidParameterValue(value);
            var match = Regex.Match(value, HidPattern);

            if (!match.Success)
                return false;

            try
            {
                hid = Parse(match);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            // The HID is built even when the CRC fails, so on a false result the out parameter may
            // still be non-null.
            return (skipCrcCheck || ValidateCrc(hid, match));
        }

        /// <summary>
        /// Parses the specified hid string
        /// </summary>
        /// <exception cref="ArgumentNullException">if <paramref name="hid"/> is null or whitespace</exception>
        /// <exception cref="ArgumentException">if <paramref name="hid"/> is not a valid hid</exception>
        /// <param name="hid">The hid.</param>
        /// <param name="skipCrcCheck">Skip CRC check</param>
        /// <returns></returns>
        public static HID Parse(string hid, bool skipCrcCheck = false)
        {
            if (string.IsNullOrWhiteSpace(hid))
                throw new ArgumentNullException("hid");

            hid = GetHidParameterValue(hid);
            var match = Regex.Match(hid, HidPattern);

            if (!match.Success)
                throw new ArgumentException(string.Format("'{0}' does not match pattern '{1}'", hid, HidPattern));

            HID result = Parse(match);

            if (!skipCrcCheck && !ValidateCrc(result, match))
                throw new ArgumentException("'" + hid + "' has a invalid crc value.");

            return result;
        }

        /// <summary>
        /// A public method do calculate what the CRC value should be for a given HID.
        /// </summary>
        /// <param name="value">The hid string to calculate the checksum from</param>
        /// <remarks>this version expects the hid string, however it may be possible to create a version that takes values
        /// from the seperate components as well</remarks>
        /// <exception cref="ArgumentNullException">if <paramref name="value"/> is Null</exception>
        /// <exception cref="ArgumentException">if <paramref name="value"/> is less then 24 characters long</exception>
        /// <returns>the calculated check sum</returns>
        public static int CalculateChecksum(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException("value");

            // Only the first 24 characters count. Any check digit at index 24 is ignored, so the
            // full 25-character HID can be passed in.
            if (value.Length < 24)
                throw new ArgumentException("'value-argument must be at least 24 characters long.");


            var checksum = 0;
            for (var i = 0; i < 24; i++)
            {
                // Weights alternate 1,3,1,3... from index 0. Example: with digits "12" first, 1*1
                // + 2*3 = 7.
                checksum += GetNumericValue(value[i]) * ((i % 2 == 0) ? 1 : 3);
               
            }
            var sum = checksum % 10;

            // Gives the digit that brings the total up to a multiple of 10. A sum of 47 gives 3,
            // and a sum of 50 gives 0.
            return (sum == 0) ? 0 : (10 - sum);
        }

        public override int GetHashCode()
        {
            // Day is hashed here, and Equals compares the formatted string, which also contains
            // the day. Equal objects therefore get equal hashes.
            return ((((((((_year * 397) ^ _week) * 397) ^ (_ffl != null ? _ffl.GetHashCode() : 0)) * 397) ^ (_articleNumber != null ? _articleNumber.GetHashCode() : 0)) * 397) ^ _sequence) * 397 ^ (int)Day;
        }


        public override bool Equals(object obj)
        {
            // An HID also counts as equal to a string holding its exact formatted text.
            var asHid = obj as HID;
            if (asHid is not null)
                return (asHid.ToString() == ToString());

            var asString = obj as string;
            return (asString != null) && (asString == ToString());
        }

        /// <summary>
        /// Formatted output of the hid string
        /// </summary>
        /// <returns>the formatted hid string</returns>
        public override string ToString()
        {
            return ToHID(this);
        }

        // private statics
        private static string ToHID(HID hid)
        {
            return ToHID(hid.ArticleNumber, hid.FFL, hid.Year, hid.Week, hid.Day, hid.SequenceNumber);
        }

        private static string ToHID(string pnc, string ffl, int year, int week, DayOfWeek day, int sequenceNumber)
        {
            // DayOfWeek has Sunday as 0, but the HID uses 7 for Sunday. The Monday-Saturday values
            // 1-6 map straight across.
            string weekday = ((day == DayOfWeek.Sunday) ? "7" : ((int)day).ToString(CultureInfo.InvariantCulture));
            const string iteration = "0";
            var sequence = sequenceNumber.ToString(CultureInfo.InvariantCulture).PadLeft(5, '0');
            // The week is padded to two digits, and the trailing "0" is a placeholder. The next
            // line overwrites it with the check digit.
            var builder = new StringBuilder($"{pnc}{ffl}{year}{week.ToString(CultureInfo.InvariantCulture).PadLeft(2, '0')}{weekday}{sequence}{iteration}");

            builder[builder.Length - 1] = (char)(0x30 + CalculateChecksum(builder.ToString()));

            return builder.ToString();
        }

        private static int GetNumericValue(char c)
        {
            if (char.IsDigit(c))
            {
                return (int)char.GetNumericValue(c);
            }

            // Letters A-Z map to 10-35, since 'A' is 65 and 65 - 55 = 10. Only digits and
            // uppercase letters reach here through the FFL pattern.
            return c - 55;
        }

        private static string GetHidParameterValue(string hid)
        {
            // remove parameter from querystring format if needed
            if (hid.Contains("HID="))
            {
                Match valueMatch = Regex.Match(hid, @"HID=([^&]*)");
                if (valueMatch.Success)
                {
                    hid = valueMatch.Groups[1].Value;
                }
            }
            return hid;
        }

        private static bool ValidateCrc(HID hid, Match match)
        {
            var crc = CalculateChecksum((string)hid).ToString();

            // The stored digit is compared with a checksum rebuilt from the parsed fields. The
            // rebuild runs through the same formatting, so the round trip has to reproduce the
            // input.
            return match.Groups[7].Value[0] == crc[0];
        }

        private static HID Parse(Match match)
        {
            var result = new HID
            {
                ArticleNumber = match.Groups[1].Value,
                FFL = match.Groups[2].Value,
                Year = int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture),
                Week = int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture),
                SequenceNumber = int.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture)
            };

            // The pattern limits this group to 1-7. Value 7 is the only one outside the DayOfWeek
            // range.
            var day = int.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture);
            if (day == 7)
                result.Day = DayOfWeek.Sunday;
            else
                result.Day = (DayOfWeek)day;

            return result;
        }

        private void SetProperty(ref string dest, string value, string pattern)
        {
            // An unchanged value skips validation. A null value only reaches Regex.IsMatch when it
            // differs from the current value.
            if (string.Equals(dest, value))
                return;

            if (!Regex.IsMatch(value, pattern))
                throw new InvalidCastException("'" + value + "' does not match pattern " + pattern);

            dest = value;
        }

    }
}
