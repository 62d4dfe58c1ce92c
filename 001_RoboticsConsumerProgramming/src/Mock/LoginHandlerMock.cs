/*
 * Implements ILoginHandler so that every login method returns true at once, whether synchronous,
 * asynchronous or per node. Code that requires a login therefore proceeds without any real
 * authentication.
 */
using System.Threading.Tasks;
using JalveLor.Linking;
using JalveLor.AlleZo;

namespace Robotics.ConsumerProgramming.Mock
{
    public class LoginHandlerMock : ILoginHandler
    {
        public bool LoginService()
        {
            return true;
        }

        public Task<bool> LoginServiceAsync()
        {
            return Task.FromResult(true);
        }

        public bool LoginAdvanced()
        {
            return true;
        }

        public Task<bool> LoginAdvancedAsync()
        {
            return Task.FromResult(true);
        }

        public bool LoginServiceOnNode(INode node)
        {
            return true;
        }

        public bool LoginAdvancedOnNode(INode node)
        {
            return true;
        }
    }
}
