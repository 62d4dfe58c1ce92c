using Robotics.DemoMower.Models;

namespace Robotics.DemoMower.Reflection
{
    /// <summary>
    /// Binds a model property to a parameter of a protocol command, on the Main node unless another
    /// node is given. A property may answer several commands.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    internal class MowerCommandAttribute : Attribute
    {
        public MowerCommandAttribute(string family, string command, string parameterName, NodeName nodeName = NodeName.Main)
        {
            // Family, command and parameter name are required; null is rejected at attribute
            // construction.
            Family = family ?? throw new ArgumentNullException(nameof(family));
            Command = command ?? throw new ArgumentNullException(nameof(command));
            ParameterName = parameterName ?? throw new ArgumentNullException(nameof(parameterName));
            NodeName = nodeName;
        }

        public string Command { get; }

        public string Family { get; }

        public string ParameterName { get; }

        public NodeName NodeName { get; }
    }
}
