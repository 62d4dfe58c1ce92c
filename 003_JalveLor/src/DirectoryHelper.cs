using System;
using System.IO;
using System.Reflection;

namespace JalveLor;

public static class DirectoryHelper
{
    public static string GetApplicationDataFolder()
    {
        // Yields a path such as "<roaming app data>\RALRETRA App"; the folder is not created here.
        return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "RALRETRA App";
    }

    public static string GetExeFolder()
    {
        Assembly executingAssembly = Assembly.GetEntryAssembly();

        // GetEntryAssembly can return null when called from unmanaged code, so there is no exe
        // folder to report.
        if (executingAssembly == null)
        {
            throw new InvalidOperationException("Call to GetEntryAssembly returned null");
        }

        // Returns null if the location has no parent directory.
        return new FileInfo(executingAssembly.Location).Directory?.FullName;
    } 
}
