using System.Threading.Tasks;
using JalveLor.Linking;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// Default-PIN logins, at device level or on a single node.
    /// </summary>
    public interface ILoginHandler
    {
        /// <summary>
        /// Logs in using the 'service' access level using default PINs, with no timeout
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        bool LoginService();
        /// <summary>
        /// Asynchronous form of LoginService, which likewise uses the default PINs.
        /// </summary>
        Task<bool> LoginServiceAsync();

        /// <summary>
        /// Logs in using the 'advanced' access level using default PINs, with no timeout
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        bool LoginAdvanced();
        /// <summary>
        /// Asynchronous form of LoginAdvanced, which likewise uses the default PINs.
        /// </summary>
        Task<bool> LoginAdvancedAsync();
        
        /// <summary>
        /// Logs in using the 'service' access level using default PINs, with no timeout. This login is limited to one node.
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        bool LoginServiceOnNode(INode node);

        /// <summary>
        /// Logs in using the 'advanced' access level using default PINs, with no timeout. This login is limited to one node.
        /// </summary>
        /// <returns>True if successful, otherwise false</returns>
        bool LoginAdvancedOnNode(INode node);
    }
}
