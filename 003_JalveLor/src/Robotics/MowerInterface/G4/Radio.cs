/*
 * Reports on the radio of the RTK node: whether its status command exists, its status, its device
 * type mapped to a RadioType, and whether its frequency calibration value is ok. Readiness does
 * not come from the radio itself but from the mower state delegate supplied at construction.
 */
using System;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface.Enumerations;

namespace JalveLor.Robotics.MowerInterface.G4
{
    /// <summary>
    ///     Used to determine characteristics of the radio used as defined by the <see cref="Enumerations.RadioType" />.
    /// </summary>
    public class Radio : NoCacheComponentBase, IRadio, IComponentReady
    {
        private const string GetRadioStatusMessage = "Radio868.GetStatus()";
        private const string GetRadioTypeMessage = "Radio868.GetDeviceType()";
        private const string RadioStatusValue = "status";
        private const string RadioTypeValue = "deviceType";
        private const string IsFrequencyCalibrationValueOkayMessage = "Radio868.IsFreqCalibrationValueOk()";
        private const string IsFreqCalibrationValueOkValue = "isFreqCalibrationValueOk";

        private Func<Task<MowerState>> getMowerState;
        private MowerNode RTKNode;

        /// <inheritdoc />
        public Radio(Func<Task<MowerState>> mowerStateFunc, SendHelper sendHelper, MowerNode rtkNode) : base(sendHelper)
        {
            getMowerState = mowerStateFunc;
            RTKNode = rtkNode;
        }

        /// <inheritdoc />
        public bool HasRadio()
        {
            // Checks only that the command exists on the RTK node; nothing is sent.
            return SendHelper.CommandExists("Radio868", "GetStatus", RTKNode);
        }

        /// <inheritdoc />
        public async Task<RadioStatus> GetRadioStatus()
        {
            byte? value = await SendHelper.Get<byte?>(GetRadioStatusMessage, RadioStatusValue, RTKNode);
            // The byte is parsed through its decimal string, so a null reply gives
            // RadioStatus.Error. Enum.TryParse accepts any numeric string, so a number with no
            // named member still parses.
            return Enum.TryParse(value?.ToString(), out RadioStatus status) ? status : RadioStatus.Error;
        }

        /// <inheritdoc />
        public async Task<RadioType> GetRadioType()
        {
            byte? value = await SendHelper.Get<byte?>(GetRadioTypeMessage, RadioTypeValue, RTKNode);
            if (value == null)
            {
                return RadioType.Unknown;
            }

            // Codes 3 to 7 all map to Radio915, while 1 and any code above 7 map to Unknown; for
            // example, 5 gives Radio915 and 8 gives Unknown.
            return value switch
            {
                0 => RadioType.None,
                1 => RadioType.Unknown,
                2 => RadioType.Radio868,
                3 or 4 or 5 or 6 or 7 => RadioType.Radio915,
                _ => RadioType.Unknown,
            };
        }

        public async Task<bool?> IsFrequencyCalibrationValueOk()
        {
            return await SendHelper.GetNullableBoolean(IsFrequencyCalibrationValueOkayMessage,
                    IsFreqCalibrationValueOkValue, RTKNode);
        }

        /// <inheritdoc />
        public async Task<ReadyState> GetReadyState()
        {
            // The delegate is awaited on every call, so readiness reflects the mower state at that
            // moment.
            var mowerState = await getMowerState();
            // Starts as Available and gains the Locked flag when the mower state reports itself
            // locked.
            var state = ReadyState.Available;

            //Skip status since that may take too long to update
            if (mowerState.Locked) state |= ReadyState.Locked;

            return state;
        }
    }
}
