/*
 * Holds a RalretraAttribute together with its CompiledAttribute and CompiledGroupByProperty; each
 * is settable and may be null.
 */
namespace JalveLor.Robotics.UI.ViewModels.OperationsViewModels
{
    using JalveLor.RalretraParser;
    using JalveLor.RalretraParser.RalretraAttributeCompilation;

    internal class CombinedAttribute
    {
        public RalretraAttribute RalretraAttribute { get; set; }
        public CompiledGroupByProperty GroupBy { get; set; }
        public CompiledAttribute CompiledAttribute { get; set; }
    }
}
