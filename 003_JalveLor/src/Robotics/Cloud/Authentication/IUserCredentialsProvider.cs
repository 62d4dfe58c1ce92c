/*
 * Takes no arguments and asynchronously supplies an IUserCredentials instance.
 */
using System.Threading.Tasks;

namespace JalveLor.Robotics.Cloud.Authentication
{
    public interface IUserCredentialsProvider
    {
        Task<IUserCredentials> GetUserCredentialsAsync();
    }
}
