namespace JalveLor.Robotics.MowerInterface
{
    /// <summary>
    /// Contains the current mower state.
    /// </summary>
    public class MowerState
    {
        /// <summary>
        /// Gets or sets a value indicating whether the stop button is active.
        /// </summary>
        public bool StopButtonActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mower is locked.
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the power switch is not active.
        /// </summary>
        public bool PowerSwitchInactive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mower is lifted.
        /// </summary>
        public bool Lifted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mower is upside down.
        /// </summary>
        public bool UpsideDown { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mower is tilted.
        /// </summary>
        public bool Tilted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mower has been in a collision with an object.
        /// </summary>
        public bool Collision { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mower is outside its boundary.
        /// </summary>
        public bool OutsideBoundary { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the no loop signal error happened, requesting two actions to clear.
        /// </summary>
        public bool NoLoopSignal { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether two separate actions is needed to clear blade errors.
        /// </summary>
        public bool TwoSeparateActionsNeededBlade { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether two separate actions is needed to clear wheels errors.
        /// </summary>
        public bool TwoSeparateActionsNeededWheels { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether warning sounds is needed to clear error conditions.
        /// </summary>
        public bool WarningSoundNeeded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the charging sequence is still not finished.
        /// </summary>
        public bool ChargingOngoing { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a no loop signal error sent specific for blade motor.
        /// </summary>
        public bool NoLoopSignalBlade { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the collision sensors are current on
        /// </summary>
        public bool CollisionIsActive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the uc memory valid check has failed.
        /// </summary>
        public bool MemoryNotValidated { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the blades have been lifted.
        /// </summary>
        public bool BladeLift { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the blades have been tilted.
        /// </summary>
        public bool BladeTilt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the blade cutting unit has been in collision.
        /// </summary>
        public bool BladeCollision { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the blades have been turned upside down.
        /// </summary>
        public bool BladeUpsideDown { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the error cause is that the power mode LED is broken.
        /// </summary>
        public bool PowerModeLedBroken { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the mower is folded. For cutting deck that supports foldning.
        /// </summary>
        public bool Folded { get; set; }
    }
}
