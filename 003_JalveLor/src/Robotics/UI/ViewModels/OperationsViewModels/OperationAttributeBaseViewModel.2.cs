using JalveLor.RalretraParser;
using JalveLor.RalretraParser.RalretraAttributeCompilation;

namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    public abstract partial class OperationAttributeBaseViewModel
    {
        /// <summary>
        /// The argument a parameter view model starts with and edits.
        /// </summary>
        protected abstract RalretraArgument GetRalretraArgumentForParameter(CompiledAttributeCommand.Parameter parameter);
    }
}
