/*
 * Flag values combined with |; every member except Available is one bit from 1<<0 to 1<<23, so
 * Lifted|Tilted is 16+64 = 80.
 */
using System;

namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    [Flags]
    public enum ReadyState
    {
        /// <summary>
        /// Zero means no bit is set; HasFlag(Available) is true for every value, so test it with
        /// ==.
        /// </summary>
        Available = 0,
        StopButtonActive = 1 << 0,
        StopButtonInactive = 1 << 1,
        Locked = 1 << 2,
        PowerSwitchInactive = 1 << 3,
        Lifted = 1 << 4,
        UpsideDown = 1 << 5,
        Tilted = 1 << 6,
        Collision = 1 << 7,
        OutsideBoundary = 1 << 8,
        NoLoopSignal = 1 << 9,
        TwoSeparateActionsNeededBlade = 1 << 10,
        TwoSeparateActionsNeededWheels = 1 << 11,
        WarningSoundNeeded = 1 << 12,

        /// <summary>
        /// Internal use only.
        /// </summary>
        ChargingOngoing = 1 << 13,

        NoLoopSignalBlade = 1 << 14,
        CollisionIsActive = 1 << 15,
        MemoryNotValidated = 1 << 16,
        BladeLift = 1 << 17,
        BladeTilt = 1 << 18,
        BladeCollision = 1 << 19,
        BladeUpsideDown = 1 << 20,
        PowerModeLedBroken = 1 << 21,
        Folded = 1 << 22,

        NotAvailable = 1 << 23
    }
}
