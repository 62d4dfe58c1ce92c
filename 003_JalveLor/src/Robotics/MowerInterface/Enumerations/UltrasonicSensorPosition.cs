namespace JalveLor.Robotics.MowerInterface.Enumerations
{
    // The layout below follows the definitions in operation ultraSensDrv/setupAction/set/ultraPosition
    // It is not allowed to use gaps in this layout.
    public enum UltrasonicSensorPosition
    {
        /// <summary>
        /// Right side, corner, ->select 1 in UISetup
        /// 0
        /// </summary>
        Right = 0x00,

        /// <summary>
        /// Center Right(sensor pointing to the right side)-> Select 3 in UISetup
        /// 1
        /// </summary>
        CenterRight,

        /// <summary>
        /// Center Left(sensor pointing to the left side) -> Select 2 in UISetup
        /// 2
        /// </summary>
        CenterLeft,

        /// <summary>
        /// Left side, corner -> Select 0 in UISetup
        /// 3
        /// </summary>
        Left,
    }
}
