/*
 * Maps the attributes of one service level from JSON, keeping the wire form in the serialized
 * properties: type and status as upper-case strings, start and end dates as Unix milliseconds. The
 * JsonIgnore properties give typed views that convert on every get and set through the private
 * helpers, so the stored strings and numbers hold the only state. Only the string constants below
 * are accepted. Any other value, including the null left by an absent field, makes the typed
 * getter throw ArgumentOutOfRangeException, while deserialization itself still succeeds.
 */
using System;
using Newtonsoft.Json;
using JalveLor.Robotics.MowerInterface.Extensions;

namespace JalveLor.Robotics.Cloud.LandelioCare
{
    public class ServiceLevelAttributes
    {
        /// <summary>
        /// Wire values for the service level type. Matching is exact, so "extended warranty" in
        /// lower case is rejected.
        /// </summary>
        private const string ExtendedWarranty = "EXTENDED WARRANTY";
        private const string ServiceContract = "SERVICE CONTRACT";
        private const string OperationalLease = "OPERATIONAL LEASE";
        private const string LegacyExtendedWarranty = "LEGACY EXTENDED WARRANTY";

        /// <summary>
        /// Wire values for the status, matched exactly like the type values.
        /// </summary>
        private const string Pending = "PENDING";
        private const string Active = "ACTIVE";
        private const string OnHold = "ON_HOLD";
        private const string Cancelled = "CANCELLED";
        private const string NeverActivated = "NEVER_ACTIVATED";
        private const string Expired = "EXPIRED";
        [JsonProperty("type")]
        public string TypeStr { get; set; }

        [JsonProperty("iprId")]
        public string IprId { get; set; }

        [JsonProperty("serviceContractProduct")]
        public string ServiceContractProduct { get; set; }

        [JsonProperty("servicePlanId")]
        public string ServicePlanId { get; set; }

        /// <summary>
        /// Milliseconds since the Unix epoch. An absent field leaves 0, which StartDate reads as
        /// the epoch in local time.
        /// </summary>
        [JsonProperty("startDate")]
        public long StartDateUnixTimeMillis { get; set; }

        [JsonProperty("endDate")]
        public long EndDateUnixTimeMillis { get; set; }

        [JsonProperty("status")]
        public string StatusStr { get; set; }

        [JsonIgnore]
        public ServiceLevelAttributeType Type
        {
            get => StringToServiceLevelAttributeType(TypeStr);
            // Writing the enum rewrites TypeStr, so the next serialization carries the matching
            // constant.
            set => TypeStr = ServiceLevelAttributeTypeToString(value);
        }

        [JsonIgnore]
        public ServiceLevelStatus Status
        {
            get => StringToServiceLevelStatus(StatusStr);
            set => StatusStr = ServiceLevelStatusToString(value);
        }

        [JsonIgnore]
        public DateTime StartDate
        {
            get => UnixTimeMillisToDateTime(StartDateUnixTimeMillis);
            // Round trips lose precision because the setter keeps whole seconds only: a time set
            // at .750 seconds reads back at .000.
            set => StartDateUnixTimeMillis = DateTimeToUnixTimeMillis(value);
        }

        [JsonIgnore]
        public DateTime EndDate
        {
            get => UnixTimeMillisToDateTime(EndDateUnixTimeMillis);
            set => EndDateUnixTimeMillis = DateTimeToUnixTimeMillis(value);
        }

        private long DateTimeToUnixTimeMillis(DateTime dateTime)
        {
            // ToUnixTimeStamp yields a whole count of seconds, which is scaled to milliseconds, so
            // 90 seconds becomes 90000.
            return dateTime.ToUnixTimeStamp() * 1000;
        }

        private DateTime UnixTimeMillisToDateTime(long unixTimeMillis)
        {
            // The UTC time is turned into local time with the offset in force at that date.
            var dateTime = DateTime.UnixEpoch;
            // UnixEpoch is a UTC value, so 3600000 ms first gives one hour past the epoch in UTC,
            // before the local shift.
            return dateTime.AddMilliseconds(unixTimeMillis).ToLocalTime();
        }

        private ServiceLevelAttributeType StringToServiceLevelAttributeType(string str)
        {
            switch (str)
            {
                case ExtendedWarranty:
                    return ServiceLevelAttributeType.ExtendedWarranty;
                case ServiceContract:
                    return ServiceLevelAttributeType.ServiceContract;
                case OperationalLease:
                    return ServiceLevelAttributeType.OperationalLease;
                case LegacyExtendedWarranty:
                    return ServiceLevelAttributeType.LegacyExtendedWarranty;
                default:
                    // The offending string is carried as the exception's actual value.
                    throw new ArgumentOutOfRangeException(nameof(str), str, null);
            }
        }

        /// <summary>
        /// Inverse of the mapping above. An enum value outside the four named members, such as a
        /// cast integer, throws.
        /// </summary>
        private string ServiceLevelAttributeTypeToString(ServiceLevelAttributeType type)
        {
            switch (type)
            {
                case ServiceLevelAttributeType.ExtendedWarranty:
                    return ExtendedWarranty;
                case ServiceLevelAttributeType.ServiceContract:
                    return ServiceContract;
                case ServiceLevelAttributeType.OperationalLease:
                    return OperationalLease;
                case ServiceLevelAttributeType.LegacyExtendedWarranty:
                    return LegacyExtendedWarranty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// Six status strings are recognized, with the same exact matching and throwing rules as
        /// for the type.
        /// </summary>
        private ServiceLevelStatus StringToServiceLevelStatus(string str)
        {
            switch (str)
            {
                case Pending:
                    return ServiceLevelStatus.Pending;
                case Active:
                    return ServiceLevelStatus.Active;
                case OnHold:
                    return ServiceLevelStatus.OnHold;
                case Cancelled:
                    return ServiceLevelStatus.Cancelled;
                case NeverActivated:
                    return ServiceLevelStatus.NeverActivated;
                case Expired:
                    return ServiceLevelStatus.Expired;
                default:
                    throw new ArgumentOutOfRangeException(nameof(str), str, null);
            }
        }

        private string ServiceLevelStatusToString(ServiceLevelStatus status)
        {
            switch (status)
            {
                case ServiceLevelStatus.Pending:
                    return Pending;
                case ServiceLevelStatus.Active:
                    return Active;
                case ServiceLevelStatus.OnHold:
                    return OnHold;
                case ServiceLevelStatus.Cancelled:
                    return Cancelled;
                case ServiceLevelStatus.NeverActivated:
                    return NeverActivated;
                case ServiceLevelStatus.Expired:
                    return Expired;
                default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }
    }
}
