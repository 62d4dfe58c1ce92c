/*
 * Json.NET-bound battery thresholds carried in DeviceModel's batteryInfo entry: optional
 * yellow/red limit pairs for charge cycles, capacity and health, each missing key leaving its
 * property null.
 */
namespace JalveLor.Robotics.Cloud
{
    using Newtonsoft.Json;

    public class BatteryInfo
    {
        [JsonProperty("chargeCycleLimits")]
        public Limits? ChargeCycleLimits { get; set; }

        [JsonProperty("capacityLimits")]
        public Limits? CapacityLimits { get; set; }

        [JsonProperty("healthLimits")]
        public Limits? HealthLimits { get; set; }
    }

    public class Limits
    {
        [JsonProperty("yellowLimit")]
        public int YellowLimit { get; set; }

        [JsonProperty("redLimit")]
        public int RedLimit { get; set; }
    }
}
