/*
 * Zip bundle access: OpenRead yields a string list, and ExtractToDirectory unpacks into a folder.
 */
using System.Collections.Generic;

namespace JalveLor.Interfaces
{
    public interface IZipBundle
    {
        List<string> OpenRead(string file);
        void ExtractToDirectory(string file, string folder);
    }
}
