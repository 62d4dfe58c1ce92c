/*
 * Finds every type in the assembly that defines DemoMower that is neither an interface nor
 * abstract and is assignable to TInterface, including TInterface itself when it is concrete, and
 * returns a new list on each call.
 */
using System.Reflection;

namespace Robotics.DemoMower.Reflection
{
    public static class DemoMowerAssembly
    {
        internal static readonly Assembly AssemblyInstance = typeof(DemoMower).Assembly;

        public static IReadOnlyCollection<Type> GetTypes<TInterface>()
        {
            var assemblyTypes = AssemblyInstance.GetTypes();
            return assemblyTypes.Where(t => typeof(TInterface).IsAssignableFrom(t) && t is { IsInterface: false, IsAbstract: false }).ToList();
        }
    }
}
