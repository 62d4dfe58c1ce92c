/*
 * Keeps an enum parameter's selected entry and its argument in step. The selection is found by
 * comparing each compiled enum value's string form with ValueAsText. Choosing an entry writes its
 * value back to the argument.
 */
using System.Linq;
using JalveLor.RalretraParser.RalretraAttributeCompilation;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    public class OperationEnumParameterViewModel : OperationParameterViewModel
    {
        private CompiledAttributeCommand.CompiledTypeEnum _selectedEnum;
        
        public OperationEnumParameterViewModel(CompiledAttributeCommand.Parameter parameterInfo) : base(parameterInfo)
        {
            // If the type has no enum values or no value matches, the selection starts as null.
            SelectedEnum = ComplexTypeParameter?.CompiledType?.EnumValues?.FirstOrDefault(x => string.Equals(x.Value.ToString(), ValueAsText));
        }

        public CompiledAttributeCommand.CompiledTypeEnum SelectedEnum
        {
            get => _selectedEnum;
            set
            {
                // Reference comparison: selecting the same entry again raises no notification and
                // writes nothing.
                if ((object)value == (object)_selectedEnum)
                {
                    return;
                }

                _selectedEnum = value;
                OnPropertyChanged();
                // A null selection leaves the argument as it is.
                if (_selectedEnum != null)
                {
                    UpdateRalretraArgumentObject(_selectedEnum.Value);
                }
            }
        }

        protected override void OnRalretraArgumentChanged()
        {
            base.OnRalretraArgumentChanged();
            // After an argument change the selection is matched again, and it becomes null if no
            // enum value matches the new text.
            SelectedEnum = ComplexTypeParameter?.CompiledType?.EnumValues?.FirstOrDefault(x => string.Equals(x.Value.ToString(), ValueAsText));
        }
    }
}
