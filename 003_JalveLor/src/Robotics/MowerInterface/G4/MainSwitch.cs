/*
 * Asks the switch node for its isActivated value on each call and passes the nullable result
 * straight through from SendHelper, with no retry and no state kept beyond the node.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// The main power switch, read from the node that powers the mower.
    /// </summary>
    public class MainSwitch : NoCacheComponentBase, IMainSwitch
    {
        private const string IsActivatedMessage = "MainSwitch.IsActivated()";
        private const string IsActivatedValue = "isActivated";

        private readonly MowerNode _switchNode;

        public MainSwitch(MowerNode switchNode, SendHelper sendHelper) : base(sendHelper)
        {
            _switchNode = switchNode;
        }

        public async Task<bool?> GetMainSwitchActivated(bool cached = true)
        {
            return await SendHelper.Get<bool?>(IsActivatedMessage, IsActivatedValue, _switchNode);
        }
    }
}
