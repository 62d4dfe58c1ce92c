/*
 * The default IOperationFactory builds view models for operations and their parameters. Both
 * methods are virtual, so a subclass can replace one choice and inherit the rest.
 * CreateOperationViewModel always returns an OperationAttributeViewModel and forwards every
 * argument unchanged. CreateParameterViewModel chooses a parameter view model by testing, in
 * order, the type name, the enum flag and the simple type. Every branch sets the same four
 * properties.
 */
namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using JalveLor.RalretraParser;
    using JalveLor.RalretraParser.RalretraAttributeCompilation;
    using MowerInterface;

    public class DefaultOperationFactory : IOperationFactory
    {
        /// <inheritdoc />
        public virtual OperationAttributeBaseViewModel CreateOperationViewModel(CompiledAttribute compiledGroupAttribute, RalretraElement getElement, RalretraElement setElement, IMowerNode mowerNode, IOperationSendHelper sendHelper,
            Func<CancellationToken, Task> actionHasBeenExecuted, CancellationToken cancellationToken, string indexDescription = "", string indexValue = "" )
        {
            return new OperationAttributeViewModel(compiledGroupAttribute, getElement, setElement, mowerNode, sendHelper, actionHasBeenExecuted, cancellationToken, indexDescription, indexValue);
        }

        /// <inheritdoc />
        public virtual OperationParameterViewModel CreateParameterViewModel(RalretraSimpleType simpleType, CompiledAttributeCommand.Parameter parameter, string indexDescription, string indexValue, string descriptiveName,
            RalretraArgument ralretraArgument, string parameterTypeName = "", bool isEnum = false)
        {
            // Checked first, so the exact, case-sensitive name "tDuration" wins even when isEnum
            // is true or the simple type is UnixTime.
            if (parameterTypeName == "tDuration")
            {
                return new OperationDurationParameterViewModel(parameter)
                {
                    IndexDescription = indexDescription,
                    IndexValue = indexValue,
                    DescriptiveName = descriptiveName,
                    RalretraArgument = ralretraArgument
                };
            }

            // The enum flag beats the simple type: an enum whose simple type is UnixTime still
            // gets the enum view model.
            if (isEnum)
            {
                return new OperationEnumParameterViewModel(parameter)
                {
                    IndexDescription = indexDescription,
                    IndexValue = indexValue,
                    DescriptiveName = descriptiveName,
                    RalretraArgument = ralretraArgument
                };
            }

            // Any other simple type falls back to the generic view model, as do the defaults of an
            // empty type name and isEnum false.
            return simpleType switch
            {
                RalretraSimpleType.UnixTime => new OperationUnixTimeParameterViewModel(parameter)
                {
                    IndexDescription = indexDescription,
                    IndexValue = indexValue,
                    DescriptiveName = descriptiveName,
                    RalretraArgument = ralretraArgument
                },

                RalretraSimpleType.RoboticsVersion => new OperationRoboticVersionParameterViewModel(parameter)
                {
                    IndexDescription = indexDescription,
                    IndexValue = indexValue,
                    DescriptiveName = descriptiveName,
                    RalretraArgument = ralretraArgument
                },

                _ => new OperationParameterViewModel(parameter)
                {
                    IndexDescription = indexDescription,
                    IndexValue = indexValue,
                    DescriptiveName = descriptiveName,
                    RalretraArgument = ralretraArgument
                }
            };
        }
    }
}
