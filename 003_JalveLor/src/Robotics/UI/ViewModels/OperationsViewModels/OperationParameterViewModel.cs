using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalveLor.RalretraParser;
using JalveLor.RalretraParser.RalretraAttributeCompilation;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    /// <summary>
    /// One parameter of an operation: shows the value of its argument and writes edits to it.
    /// </summary>
    public class OperationParameterViewModel : INotifyPropertyChanged
    {
        private RalretraArgument _ralretraArgument;
        private bool _edited;
        private string _indexDescription;
        private string _indexValue;
        private string _descriptiveName;

        public OperationParameterViewModel(CompiledAttributeCommand.Parameter parameterInfo)
        {
            ParameterInfo = parameterInfo;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public CompiledAttributeCommand.Parameter ParameterInfo { get; }

        /// <summary>
        /// The parameter's type when it is a complex (named, possibly enumerated) type, else null.
        /// </summary>
        public CompiledAttributeCommand.ComplexTypeParameter? ComplexTypeParameter => ParameterInfo as CompiledAttributeCommand.ComplexTypeParameter;

        public string Name => ParameterInfo.Name;

        public bool IsIndex => ParameterInfo.IsIndex;

        public string IndexDescription { get => _indexDescription; set { _indexDescription = value; OnPropertyChanged(); } }

        public string IndexValue { get => _indexValue; set { _indexValue = value; OnPropertyChanged(); } }

        public string DescriptiveName { get => _descriptiveName; set { _descriptiveName = value; OnPropertyChanged(); } }

        /// <summary>
        /// True once the value was changed here and not yet sent or read back.
        /// </summary>
        public bool Edited { get => _edited; set { _edited = value; OnPropertyChanged(); } }

        public RalretraArgument RalretraArgument
        {
            get => _ralretraArgument;
            set
            {
                _ralretraArgument = value;
                OnRalretraArgumentChanged();
            }
        }

        public string? ValueAsText => RalretraArgument?.ValueAsText;

        protected virtual void OnRalretraArgumentChanged()
        {
            OnPropertyChanged(nameof(RalretraArgument));
            OnPropertyChanged(nameof(ValueAsText));
        }

        /// <summary>
        /// Writes an edited value to the argument, converted to the argument's type, and marks
        /// the parameter edited. Does nothing while there is no argument.
        /// </summary>
        protected void UpdateRalretraArgument(object? value)
        {
            if (RalretraArgument == null)
            {
                return;
            }

            if (value == null)
            {
                RalretraArgument.Value = null;
            }
            else
            {
                RalretraArgument.SafeAssignValue(value);
            }

            ArgumentEdited();
        }

        /// <summary>
        /// Writes a value that is already in the argument's form (such as an enum value of the
        /// model) and marks the parameter edited.
        /// </summary>
        protected void UpdateRalretraArgumentObject(object value)
        {
            if (RalretraArgument == null)
            {
                return;
            }

            RalretraArgument.Value = value;
            ArgumentEdited();
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ArgumentEdited()
        {
            OnRalretraArgumentChanged();
            Edited = true;
        }
    }
}
