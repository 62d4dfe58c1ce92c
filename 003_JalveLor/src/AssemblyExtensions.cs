using System.Reflection;

namespace JalveLor;

public static class AssemblyExtensions
{
    /// <summary>
    /// Returns information about the assembly, namely:
    /// -the assembly name
    /// -the assembly version (major.minor.build.revision)
    /// -the assembly git has
    /// Optionally it can return the assembly version using 3 version numbers (major.minor.build)
    /// </summary>
    public static ExtendedAssemblyInfo GetExtendedAssemblyInfo(this Assembly assembly, bool useFourNumberVersion = true)
    {
        return new ExtendedAssemblyInfo(assembly, useFourNumberVersion);
    }
}
