using System.Collections.Generic;
using System.Threading.Tasks;
using JalveLor.Interfaces;
using JalveLor.Linking;
using JalveLor.Robotics.Cloud.Configuration;

namespace JalveLor.AlleZo
{
    /// <summary>
    /// Apply parameters to IAlleZo. Depends on ILinkHost, ILoginHandler and IRalretraElementLookup.
    /// </summary>
    public interface IConfigurationHandler
    {
        /// <summary>
        /// Gets a configuration for the given article number and applies it to the IAlleZo.
        /// </summary>
        /// <returns>True on the configuration has been applied successfully, otherwise false</returns>
        Task<bool> ApplyConfigurationAsync(string pncNumber);
        /// <summary>
        /// Blocking form of ApplyConfigurationAsync, taking the same article number.
        /// </summary>
        bool ApplyConfiguration(string pncNumber);
        
        /// <summary>
        /// Applies the specified configuration to the IAlleZo.
        /// </summary>
        /// <param name="statistics">Set to null to disable statistics logging</param>
        bool ApplyConfiguration(DeviceConfiguration deviceConfiguration, IStatistics statistics = null);
        
        /// <summary>
        /// Applies the specified configuration from file to the IAlleZo. This is primarily used
        /// for testing, or if you want to use a configuration that isn't provided by the remote.
        /// </summary>
        bool ApplyConfigurationFromFile(string filePath);
        /// <summary>
        /// Performs a quick test to see if all expected exist in the initial list of nodes.
        /// </summary>
        /// <returns>False if no configuration was found, or the list of nodes are missing at least one node. Otherwise true.</returns>
        bool HasAllExpectedNodes(List<ConfigNode> nodes);
        /// <summary>
        /// Converts a configuration file into the embedded command file format, and returns false
        /// on failure.
        /// </summary>
        bool ConvertConfigToEmbeddedFormat(string configFile, string embeddedFile);
    }
}
