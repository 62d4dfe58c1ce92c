/*
 * Shows a Unix time argument as a nullable DateTime and writes a chosen date back through the base
 * class, which converts it to the argument's type and marks the parameter edited.
 */
using System;
using JalveLor.RalretraParser.RalretraAttributeCompilation;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    /// <summary>
    /// Edits a Unix time argument as a date and time.
    /// </summary>
    public class OperationUnixTimeParameterViewModel : OperationParameterViewModel
    {
        public OperationUnixTimeParameterViewModel(CompiledAttributeCommand.Parameter parameterInfo) : base(parameterInfo)
        { }

        public DateTime? ValueAsDateTime
        {
            get => RalretraArgument?.ValueAsDateTime;
            set
            {
                // Setting null leaves the argument's value as it was, and setting the time already
                // held does not mark the parameter edited.
                if (value.HasValue && value != ValueAsDateTime)
                {
                    UpdateRalretraArgument(value.Value);
                }
            }
        }

        protected override void OnRalretraArgumentChanged()
        {
            base.OnRalretraArgumentChanged();
            OnPropertyChanged(nameof(ValueAsDateTime));
        }
    }
}
