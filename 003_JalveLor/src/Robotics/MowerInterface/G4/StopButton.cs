/*
 * Reads and calibrates the stop button on one node. Reads return the node's nullable isActivated
 * or isCalibrated value, and calibration reports success when the response is not failed. The
 * activation message is virtual, so subclasses can ask with a different command while keeping the
 * same response key.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// The stop button on the given node.
    /// </summary>
    public class StopButton : NoCacheComponentBase, IStopButton
    {
        private const string IsActivatedMessage = "StopButton.IsActivated()";
        private const string CalibrateMessage = "StopButton.Calibrate()";
        private const string IsCalibratedMessage = "StopButton.IsCalibrated()";
        private const string IsActivatedValue = "isActivated";
        private const string IsCalibratedValue = "isCalibrated";

        public StopButton(SendHelper sendHelper, MowerNode stopButtonNode) : base(sendHelper)
        {
            StopButtonNode = stopButtonNode;
        }

        protected MowerNode StopButtonNode { get; }

        /// <summary>
        /// An override must return a message whose reply still carries isActivated, since the read
        /// looks up that name.
        /// </summary>
        protected virtual string ActivatedMessage => IsActivatedMessage;

        /// <summary>
        /// A resilient read asks once more when the first answer is missing.
        /// </summary>
        public async Task<bool?> GetIsStopButtonActive(bool isResilient = false, bool cached = true)
        {
            var isActivated = await SendHelper.Get<bool?>(ActivatedMessage, IsActivatedValue, StopButtonNode);
            // Only a null first answer triggers the second read, and only once; a false answer is
            // returned as it is.
            if (isActivated == null && isResilient)
            {
                isActivated = await SendHelper.Get<bool?>(ActivatedMessage, IsActivatedValue, StopButtonNode);
            }

            return isActivated;
        }

        public async Task<bool> CalibrateStopButton()
        {
            var response = await SendHelper.ExecFunction(CalibrateMessage, StopButtonNode);
            return !response.Failed;
        }

        public async Task<bool?> IsStopButtonCalibrated()
        {
            return await SendHelper.Get<bool?>(IsCalibratedMessage, IsCalibratedValue, StopButtonNode);
        }
    }
}
