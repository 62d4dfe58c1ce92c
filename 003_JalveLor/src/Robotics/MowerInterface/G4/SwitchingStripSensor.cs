/*
 * Asks the sensor node whether the mower body is lifted. GetIsLifted passes the query text, the
 * name of the answer's value and the node kept from the constructor to SendHelper.Get, and returns
 * the bool? that call yields.
 */
using System;
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// The switching strip that reports when the body is lifted.
    /// </summary>
    public class SwitchingStripSensor : NoCacheComponentBase, ISwitchingStripSensor
    {
        /// <summary>
        /// The text sent to the node, and the key whose value is read from its answer.
        /// </summary>
        private const string IsLiftedMessage = "SwitchingStrip.IsLifted()";
        private const string IsLiftedValue = "lifted";

        private readonly MowerNode _sensorNode;

        public SwitchingStripSensor(SendHelper sendHelper, MowerNode sensorNode, bool cacheEnabled, TimeSpan expiresAfter) : base(sendHelper)
        {
            _sensorNode = sensorNode;
        }

        public async Task<bool?> GetIsLifted(bool cached = true)
        {
            return await SendHelper.Get<bool?>(IsLiftedMessage, IsLiftedValue, _sensorNode);
        }
    }
}
