/*
 * Stands in for the robotics login handler: the base is built with 0, and both login calls succeed
 * at once with no I/O.
 */
using System.Threading.Tasks;
using JalveLor.Robotics;

namespace JalveLor.UnitTesting;

public class FakeLoginHandler : RoboticsLoginHandler
{
    /// <inheritdoc />
    public FakeLoginHandler() : base(0)
    {
    }

    public override bool LoginService()
    {
        return true;
    }

    public override Task<bool> LoginServiceAsync()
    {
        return Task.FromResult(LoginService());
    }
}
