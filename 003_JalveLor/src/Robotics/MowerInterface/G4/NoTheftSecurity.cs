/*
 * Security variant that reports theft protection as never enabled and does not query the mower.
 * The constructor keeps all three nodes in its own fields but passes the base class null in place
 * of the front motor control node.
 */
using System;
using System.Threading.Tasks;
using JalveLor.NativeAttributes;
using JalveLor.RalretraParser;

namespace JalveLor.Robotics.MowerInterface.G4
{
	/// <summary>
	///     Represents the security controls of a mower with no theft protection.
	/// </summary>
	public class NoTheftSecurity : Security
	{
		private readonly MowerNode _motorControlFront;
		private readonly MowerNode _motorControlRear;
		private readonly MowerNode _mainNode;

		/// <inheritdoc />
		public NoTheftSecurity(SendHelper sendHelper, MowerNode motorControlFront, MowerNode motorControlRear, MowerNode mainNode) : base(sendHelper, null, motorControlRear, mainNode)
		{
			_motorControlFront = motorControlFront;
			_motorControlRear = motorControlRear;
			_mainNode = mainNode;
		}

		/// <inheritdoc />
		public override async Task<bool?> GetIsTheftProtectionEnabled()
		{
			return await Task.FromResult(false);
		}
	}
}
