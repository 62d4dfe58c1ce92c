using Newtonsoft.Json;

namespace JalveLor.Robotics.Models.Snapshot.Statistics
{
    public class MowerStatisticCounters
    {
        /// <summary>
        /// Kept as an int rather than a DateTime. No conversion happens in this class, so callers
        /// get whatever number was stored.
        /// </summary>
        [JsonProperty("timestamp")]
        public int Timestamp { get; set; }

        [JsonProperty("successfulDocking")]
        public int SuccessfulDocking { get; set; }

        [JsonProperty("unsuccessfulDocking")]
        public int UnsuccessfulDocking { get; set; }

        [JsonProperty("noLoopSignal")]
        public int NoLoopSignal { get; set; }

        [JsonProperty("maxDrivingDistance")]
        public int MaxDrivingDistance { get; set; }

        [JsonProperty("wheelSlipped")]
        public int WheelSlipped { get; set; }

        [JsonProperty("climbDetect")]
        public int ClimbDetect { get; set; }

        [JsonProperty("collision")]
        public int Collision { get; set; }

        [JsonProperty("highSpeedCollision")]
        public int HighSpeedCollision { get; set; }

        [JsonProperty("falseLiftEvent")]
        public int FalseLiftEvent { get; set; }

        [JsonProperty("complexMode")]
        public int ComplexMode { get; set; }

        [JsonProperty("localIntensiveCut")]
        public int LocalIntensiveCut { get; set; }

        [JsonProperty("terminateFollowLoop")]
        public int TerminateFollowLoop { get; set; }

        [JsonProperty("watchdogReset")]
        public int WatchdogReset { get; set; }

        [JsonProperty("hatchOpening")]
        public int HatchOpening { get; set; }

        [JsonProperty("setOfWeekTimer")]
        public int SetOfWeekTimer { get; set; }

        [JsonProperty("setOfDrivingSettings")]
        public int SetOfDrivingSettings { get; set; }

        [JsonProperty("setOfCuttingHeight")]
        public int SetOfCuttingHeight { get; set; }

        [JsonProperty("setOfLongGrassMowing")]
        public int SetOfLongGrassMowing { get; set; }

        /// <summary>
        /// Both attribute strings must stay identical to the wire key. Because this key starts with
        /// an uppercase letter, it does not follow the camelCase pattern of the keys above and must
        /// not be normalized.
        /// </summary>
        [JsonProperty("UltrasonicGhostCounter")]
        [G3ResponseValueKey("UltrasonicGhostCounter", false)]
        public int UltrasonicGhostCounter { get; set; }

        /// <summary>
        /// These four counters have only a JSON key and no G3ResponseValueKey, unlike the
        /// uppercase-keyed counters around them.
        /// </summary>
        [JsonProperty("imbalancedBladeDetected")]
        public int ImbalancedBladeDetected { get; set; }
        [JsonProperty("forcedTurnCounter")]
        public int ForcedTurnCounter { get; set; }

        [JsonProperty("collisionSumCounter")]
        public int CollisionSumCounter { get; set; }

        [JsonProperty("speedLimitCounter")]
        public int SpeedLimitCounter { get; set; }

        /// <summary>
        /// The C# name capitalizes the T, but both key strings keep "Uturn". A property can be
        /// renamed freely as long as both strings stay the same.
        /// </summary>
        [JsonProperty("UturnCounter")]
        [G3ResponseValueKey("UturnCounter", false)]
        public int UTurnCounter { get; set; }

        [JsonProperty("bounceCounter")]
        public int BounceCounter { get; set; }

        /// <summary>
        /// This U-turn group continues the same mapping, with four abort or change counters that
        /// each have their own key, written as in the wire format.
        /// </summary>
        [JsonProperty("UturnAbortedAmax")]
        [G3ResponseValueKey("UturnAbortedAmax", false)]
        public int UTurnAbortedAMax { get; set; }

        [JsonProperty("UturnAbortedTilt")]
        [G3ResponseValueKey("UturnAbortedTilt", false)]
        public int UTurnAbortedTilt { get; set; }

        [JsonProperty("UturnAbortedFrontOut")]
        [G3ResponseValueKey("UturnAbortedFrontOut", false)]
        public int UTurnAbortedFrontOut { get; set; }

        [JsonProperty("UturnChangedToBounce")]
        [G3ResponseValueKey("UturnChangedToBounce", false)]
        public int UTurnChangedToBounce { get; set; }

        /// <summary>
        /// Both attribute strings repeat the capitalized key exactly, as with the U-turn counters.
        /// </summary>
        [JsonProperty("ChildFootCounter")]
        [G3ResponseValueKey("ChildFootCounter", false)]
        public int ChildFootCounter { get; set; }

        [JsonProperty("LongReverseCounter")]
        [G3ResponseValueKey("LongReverseCounter", false)]
        public int LongReverseCounter { get; set; }

        [JsonProperty("SumSignalCounter")]
        [G3ResponseValueKey("SumSignalCounter", false)]
        public int SumSignalCounter { get; set; }

        /// <summary>
        /// The property names spell out what the keys abbreviate as "CS". Only the key strings
        /// matter for serialization and lookup, so they must keep the short form.
        /// </summary>
        [JsonProperty("LeaveCSAngleCounter")]
        [G3ResponseValueKey("LeaveCSAngleCounter", false)]
        public int LeaveChargingStationAngleCounter { get; set; }

        [JsonProperty("LeaveCSG1Counter")]
        [G3ResponseValueKey("LeaveCSG1Counter", false)]
        public int LeaveChargingStationG1Counter { get; set; }

        [JsonProperty("LeaveCSG2Counter")]
        [G3ResponseValueKey("LeaveCSG2Counter", false)]
        public int LeaveChargingStationG2Counter { get; set; }

        [JsonProperty("LeaveCSG3Counter")]
        [G3ResponseValueKey("LeaveCSG3Counter", false)]
        public int LeaveChargingStationG3Counter { get; set; }

        [JsonProperty("LeaveCSBRightCounter")]
        [G3ResponseValueKey("LeaveCSBRightCounter", false)]
        public int LeaveChargingStationBRightCounter { get; set; }

        [JsonProperty("LeaveCSBLeftCounter")]
        [G3ResponseValueKey("LeaveCSBLeftCounter", false)]
        public int LeaveChargingStationBLeftCounter { get; set; }

        /// <summary>
        /// The MaxDist group mirrors the six counters above in the same order: Angle, G1, G2, G3,
        /// BRight, BLeft. Units are not given in this code.
        /// </summary>
        [JsonProperty("LeaveCSAngleMaxDist")]
        [G3ResponseValueKey("LeaveCSAngleMaxDist", false)]
        public int LeaveChargingStationAngleMaxDist { get; set; }

        [JsonProperty("LeaveCSG1MaxDist")]
        [G3ResponseValueKey("LeaveCSG1MaxDist", false)]
        public int LeaveChargingStationG1MaxDist { get; set; }

        [JsonProperty("LeaveCSG2MaxDist")]
        [G3ResponseValueKey("LeaveCSG2MaxDist", false)]
        public int LeaveChargingStationG2MaxDist { get; set; }

        [JsonProperty("LeaveCSG3MaxDist")]
        [G3ResponseValueKey("LeaveCSG3MaxDist", false)]
        public int LeaveChargingStationG3MaxDist { get; set; }

        [JsonProperty("LeaveCSBRightMaxDist")]
        [G3ResponseValueKey("LeaveCSBRightMaxDist", false)]
        public int LeaveChargingStationBRightMaxDist { get; set; }

        [JsonProperty("LeaveCSBLeftMaxDist")]
        [G3ResponseValueKey("LeaveCSBLeftMaxDist", false)]
        public int LeaveChargingStationBLeftMaxDist { get; set; }
    }
}
