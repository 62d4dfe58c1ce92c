using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace JalveLor;

public class ExtendedAssemblyInfo
{
    /// <summary>
    /// The value that is returned when the property value could not be retrieved.
    /// Typically, only the git hash can cause this to happen.
    /// This value was chosen as invalid (will be anyway), but also to look obvious.
    /// </summary>
    private const string UnknownValue = "<unknown>";

    internal ExtendedAssemblyInfo(Assembly assemblyInfo, bool useFourNumberVersion = true)
    {
        if (assemblyInfo == null)
        {
            throw new ArgumentNullException(nameof(assemblyInfo));
        }

        GitHash = ExtractFromResource(assemblyInfo, "GitHash", UnknownValue);
        BuildConstants = ExtractFromResource(assemblyInfo, "BuildConstants", null);
        TargetFramework = ExtractFromResource(assemblyInfo, "TargetFramework", null);

        if (BuildConstants != null)
        {
            // we want to append MOBILE or EXTERNAL on the end of the string if defined
            if (BuildConstants.Contains("MOBILE"))
            {
                AssemblySuffix = "Mobile";
            }
            else if (BuildConstants.Contains("EXTERNAL"))
            {
                AssemblySuffix = "External";
            }
        }

        AssemblyName = assemblyInfo.GetName().Name;
        if (string.IsNullOrEmpty(AssemblyName))
        {
            AssemblyName = UnknownValue;
        }

        Version = assemblyInfo.GetName().Version?.ToString(useFourNumberVersion ? 4 : 3);

        if (string.IsNullOrEmpty(Version))
        {
            Version = UnknownValue;
        }
    }

    /// <summary>
    /// Depending on the build constants, returns a default suffix such as "Mobile" or "External".
    /// </summary>
    public string  AssemblySuffix { get; }

    public string GitHash { get; }
    public string Version { get; }
    public string AssemblyName { get; }
    public string  TargetFramework { get; }

    /// <summary>
    /// Formatted string containing <see cref="AssemblyName"/>, <see cref="Version"/>, and <see cref="GitHash"/>.
    /// </summary>
    public string DescriptiveString => $"{AssemblyName}{AssemblySuffix} {Version} ({GitHash})";

    internal string BuildConstants { get; }

    private static string ExtractFromResource(Assembly assembly, string name, string defaultValue)
    {
        string resourceContents = null;
        try
        {
            string resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(rn => rn.EndsWith("." + name));
            if (resourceName != null)
            {
                using Stream resourceStream = assembly.GetManifestResourceStream(resourceName);
                using StreamReader reader = new StreamReader(resourceStream);
                resourceContents = reader.ReadToEnd().Trim();
            }
        }
        catch (Exception)
        {
            // We don't care why it didn't work.
            // As long as either the result is null/empty, or an exception was hit, we set the value to the default
        }

        // If the resourceContents was retrieved but is empty or null (or whitespace), just set it to the default
        if (!string.IsNullOrEmpty(resourceContents))
        {
            return resourceContents;
        }

        return defaultValue;
    }
}
