/*
 * Lists the entry paths of a zip file and extracts it into a folder, letting every exception reach
 * the caller.
 */
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

using JalveLor.Interfaces;

namespace JalveLor.Zip;

public class Zip : IZipBundle
{
    public List<string> OpenRead(string file)
    {
        using ZipArchive zip = new ZipArchive(System.IO.File.OpenRead(file));
        // ToList runs before the archive is disposed, so all names are read while the file is
        // open.
        return zip.Entries.Select(e => e.FullName).ToList();
    }

    public void ExtractToDirectory(string file, string folder)
    {
        System.IO.Compression.ZipFile.ExtractToDirectory(file, folder);
    }
}
