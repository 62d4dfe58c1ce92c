/*
 * Shows a packed UInt16 version argument as Major and Minor bytes. Each setter packs the new byte
 * with the other byte's current value. The result is written through the base class only when it
 * differs, and the override raises Major, Minor and DescriptiveString again whenever the argument
 * changes.
 */
using JalveLor.RalretraParser.RalretraAttributeCompilation;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    /// <summary>
    /// Edits a RoboticsVersion argument (a UInt16: major in the high byte, minor in the low byte)
    /// as its two numbers.
    /// </summary>
    public class OperationRoboticVersionParameterViewModel : OperationParameterViewModel
    {
        public OperationRoboticVersionParameterViewModel(CompiledAttributeCommand.Parameter parameterInfo) : base(parameterInfo)
        { }

        public byte Major
        {
            get => (byte)(Packed >> 8);
            set => Update(value, Minor);
        }

        public byte Minor
        {
            get => (byte)Packed;
            set => Update(Major, value);
        }

        public string DescriptiveString => $"{Major}.{Minor}";

        /// <summary>
        /// With no argument, or a null value, this reads 0, shown as "0.0".
        /// </summary>
        private ushort Packed => RalretraArgument?.Value == null ? (ushort)0 : RalretraArgument.ValueAsUInt16;

        protected override void OnRalretraArgumentChanged()
        {
            base.OnRalretraArgumentChanged();
            OnPropertyChanged(nameof(Major));
            OnPropertyChanged(nameof(Minor));
            OnPropertyChanged(nameof(DescriptiveString));
        }

        private void Update(byte major, byte minor)
        {
            // For example, Major 2 and Minor 5 give 0x0205, which is 517. Writing the same numbers
            // back leaves the argument alone and Edited unset.
            var packed = (ushort)((major << 8) | minor);
            if (packed != Packed)
            {
                UpdateRalretraArgument(packed);
            }
        }
    }
}
