namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// P14 addresses its stop button by index on the main node.
    /// </summary>
    public class StopButtonP14 : StopButton
    {
        public StopButtonP14(SendHelper sendHelper, MowerNode stopButtonNode) : base(sendHelper, stopButtonNode)
        {
        }

        protected override string ActivatedMessage => "StopButton.IsActivated(index:0)";
    }
}
