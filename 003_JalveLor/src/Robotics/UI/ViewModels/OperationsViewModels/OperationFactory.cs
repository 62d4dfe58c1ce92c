/*
 * Two contracts for building operation view models: IOperationFactory turns a compiled attribute
 * with its get and set RalretraElements into an attribute view model, and a simple type with a
 * parameter into a parameter view model. IOperationSendHelper sends command strings and returns
 * the RalretraModel for a node.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalveLor.Robotics.MowerInterface;
using JalveLor.Robotics.UI.ViewModels.OperationsViewModels;
using JalveLor.RalretraParser;
using JalveLor.RalretraParser.RalretraAttributeCompilation;
using Version = System.Version;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    public interface IOperationFactory
    {
        /// <summary>
        /// actionHasBeenExecuted is an awaitable callback given a CancellationToken;
        /// indexDescription and indexValue default to empty strings, not null.
        /// </summary>
        OperationAttributeBaseViewModel CreateOperationViewModel(CompiledAttribute compiledGroupAttribute, RalretraElement getElement, RalretraElement setElement, IMowerNode mowerNode, IOperationSendHelper sendHelper, Func<CancellationToken, Task> actionHasBeenExecuted, CancellationToken cancellationToken, string indexDescription = "", string indexValue = "");

        /// <summary>
        /// parameterTypeName defaults to an empty string and isEnum to false.
        /// </summary>
        OperationParameterViewModel CreateParameterViewModel(RalretraSimpleType simpleType, CompiledAttributeCommand.Parameter parameter, string indexDescription, string indexValue, string descriptiveName, RalretraArgument ralretraArgument, string parameterTypeName = "", bool isEnum = false);
    }

    /// <summary>
    /// Sends commands and gets the RALRETRA model for a node.
    /// </summary>
    public interface IOperationSendHelper
    {
        /// <summary>
        /// node is optional and defaults to null.
        /// </summary>
        Task<RalretraElement> SendAsync(string command, IMowerNode node = null);

        /// <summary>
        /// Returns the RALRETRA model for the given mower node.
        /// </summary>
        RalretraModel GetModel(IMowerNode mowerNode);
    }
}
