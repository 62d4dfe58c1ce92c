using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using JalveLor.Interfaces;
using JalveLor.Statistics;
using JalveLor.TestSuite;

namespace JalveLor.Cpms
{
    /// <summary>
    /// Object exposed to test scripts for recording parts, creating HIDs and encrypting values.
    /// Part operations work only after the suite has raised StatisticsCreated.
    /// </summary>
    public class CpmsScriptObject
    {
        public StateEncryption Encryption { get; private set; } = new StateEncryption();
        private readonly TestSuite.TestSuite _suite;
        private JalveLor.Statistics.Statistics _statistics;
        private readonly Logger _log = LogManager.GetCurrentClassLogger();

        public CpmsScriptObject(TestSuite.TestSuite suite)
        {
            _suite = suite;
            // Statistics arrive later through this event; until then _statistics is null.
            _suite.StatisticsCreated += OnStatisticsCreated;
        }

        ~CpmsScriptObject()
        {
            _suite.StatisticsCreated -= OnStatisticsCreated;
        }

        /// <summary>
        /// This is null until statistics of type Statistics have been created.
        /// </summary>
        public PartCollection Parts => _statistics?.Parts;

        /// <summary>
        /// CPMS scripting Help function to parse a string to a HID.
        /// Example call in CPMS: Global.ToHid("17-12-01-20150-0000001-019B01")
        /// </summary>
        /// <param name="value">String representation of the hid in the following format
        /// (YY-WW-D-FFFFF-AAAAAAA-NNBB**) or (YY-WW-D-FFFFF-AAAAAAA-NNBB)</param>
        public static HID ToHid(string value)
        {
            return HID.Parse(value, false);
        }
        
        /// <summary>
        /// Writes two uppercase hex digits per byte, for example {0x0A, 0xFF} gives "0AFF". An
        /// empty array gives an empty string.
        /// </summary>
        public static string ToRalretraString(byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                var hex = b.ToString("X2");
                if (hex.Length == 1)
                {
                    builder.Append($"0{hex}");
                }
                else
                {
                    builder.Append(hex);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// All AddPart and RemovePart overloads return null and do nothing before statistics exist.
        /// </summary>
        public Part AddPart(Part part)
        {
            return _statistics?.AddPart(part);
        }

        public Part AddPart(string hidValue, string positionDescription)
        {
            return _statistics?.AddPart(hidValue, positionDescription);
        }

        public Part AddPart(HID hid, string positionDescription)
        {
            return _statistics?.AddPart(hid, positionDescription);
        }

        public Part AddPart(string serialnumber, string pnc, string positionDescription)
        {
            return _statistics?.AddPart(serialnumber, pnc, positionDescription);
        }

        public Part RemovePart(Part part)
        {
            return _statistics?.RemovePart(part);
        }

        public Part RemovedPart(string hidValue, string positionDescription)
        {
            return _statistics?.RemovePart(hidValue, positionDescription);
        }

        public Part RemovePart(HID hid, string positionDescription)
        {
            return _statistics?.RemovePart(hid, positionDescription);
        }

        public Part RemovePart(string serialnumber, string pnc, string positionDescription)
        {
            return _statistics?.RemovePart(serialnumber, pnc, positionDescription);
        }

        /// <summary>
        /// Creates a new symmetric encrypted key, and stores both the encrypted key as well as the Init Vector in the specified part
        /// </summary>
        /// <param name="property">The Part property where encrypted key and Init Vector will be stored</param>
        /// <param name="target">The Part that local property will be set in</param>
        /// <param name="certificateId">The id of a registered certificate to encrypt the key with. The certificate must be registered using #RegisterCertificate</param>
        /// <param name="keySize">the number of bits to use in symmetric key encryption 128,192,256</param>
        /// <returns>keyvaluepair with encrypted key and IV Vector</returns>
        public KeyValuePair<string, string> CreateEncryptedKey(string property, Part target, string certificateId = "", int keySize = 128)
        {
            var result = Encryption.CreateEncryptedKey(property, certificateId, keySize, target.State);
            // The bytes are rendered as uppercase hex without dashes, for example {0x1F, 0x02}
            // gives "1F02".
            string value = BitConverter.ToString(result.Value).Replace("-", "");
            return new KeyValuePair<string, string>(result.Key, value);
        }

        /// <summary>
        /// Creates a new symmetric encrypted key, and stores both the encrypted key as well as the Init Vector as a IStatisticsInfo 
        /// </summary>
        /// <param name="property">The Part property where encrypted key and Init Vector will be stored</param>
        /// <param name="certificateId">The id of a registered certificate to encrypt the key with. The certificate must be registered using #RegisterCertificate</param>
        /// <param name="keySize">the number of bits to use in symmetric key encryption 128,192,256</param>
        /// <returns>keyvaluepair with encrypted key and IV Vector</returns>
        public KeyValuePair<string, string> CreateEncryptedKey(string property, string certificateId = "", int keySize = 128)
        {
            var result = Encryption.CreateEncryptedKey(property, certificateId, keySize);
            string value = BitConverter.ToString(result.Value).Replace("-", "");
            return new KeyValuePair<string, string>(result.Key, value);
        }

        /// <summary>
        /// Creates a new HID based on the current date and a empty FFL and PNC.
        /// </summary>
        /// <returns>A new HID.</returns>
        public HID CreateHID()
        {
            // Weeks start on Monday, and week 1 is the week containing 1 January (FirstDay rule).
            Calendar cal = new CultureInfo("en-US").Calendar;
            cal.GetWeekOfYear(DateTime.Now, CalendarWeekRule.FirstDay, DayOfWeek.Monday);
            var now = DateTime.Now;
            return new HID
            {
                Year = cal.GetYear(now),
                Week = cal.GetWeekOfYear(now, CalendarWeekRule.FirstDay, DayOfWeek.Monday),
                Day = cal.GetDayOfWeek(now)
            };
        }

        /// <summary>
        /// Creates a new HID from the current date, a given PNC and FFL combo (e.g. 020185-0188-1), and a sequence number.
        /// </summary>
        /// <param name="articleNumber">The PNC (e.g. 020185)</param>
        /// <param name="ffl">The FFL (e.g. 0188)</param>
        /// <param name="sequenceNumber">The HID sequence number (usually an increasing number, e.g. incremented by factory unit position)</param>
        /// <returns>A new HID.</returns>
        public HID CreateHID(string articleNumber, string ffl, int sequenceNumber)
        {
            // The date fields come from CreateHID(); only FFL, article number and sequence are set
            // here.
            var hid = CreateHID();
            hid.FFL = ffl;
            hid.ArticleNumber = articleNumber;
            hid.SequenceNumber = sequenceNumber;
            return hid;
        }

        /// <summary>
        /// Create an encrypted property
        /// </summary>
        /// <param name="property"></param>
        /// <param name="value"></param>
        /// <param name="certificateId"></param>
        public void Encrypt(string property, string value, string certificateId = "")
        {
            if (Encryption != null)
            {
                Encryption.Encrypt(property, value, certificateId);
            }
            else
            {
                this._log?.Error("Called Encrypt when Encryption was null, property not encrypted");
            }
        }

        /// <summary>
        /// Encryption output is redirected to any IStatistics, but Parts are available only when
        /// the instance is of type Statistics.
        /// </summary>
        private void OnStatisticsCreated(object o, IStatistics s)
        {
            if (Encryption != null)
            {
                Encryption.Output = s;
            }

            if (s is JalveLor.Statistics.Statistics statistics)
            {
                _statistics = statistics;
            }
        }
    }
}
