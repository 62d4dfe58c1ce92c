using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    /// Check HasRadio before the calls below.
    /// </summary>
    public interface IRadio : IComponentReady
    {
        /// <summary>
        /// Mower can have radio built in but radio may be turned off due to regulations in a certain country which forces us to programmatically turn off the radio.
        /// </summary>
        bool HasRadio();

        /// <summary>
        /// Startup and Halted are separate from Error.
        /// </summary>
        Task<RadioStatus> GetRadioStatus();

        /// <summary>
        /// None means no radio; Unknown means its type could not be read.
        /// </summary>
        Task<RadioType> GetRadioType();
        
        /// <summary>
        /// Null means the calibration state could not be read.
        /// </summary>
        Task<bool?> IsFrequencyCalibrationValueOk();
    }
}
