/*
 * Reads zip archives on disk: it lists entry paths, extracts to a folder, and returns one entry's
 * bytes or text. Each method logs any exception and rethrows it unchanged, so callers still see
 * the original error. Text reading goes through the byte reader, so a failure there is logged
 * twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

using NLog;

using JalveLor.Interfaces;

namespace JalveLor.Zip;

public class ZipBundle : IZipBundle
{
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public List<string> OpenRead(string file)
    {
        try
        {
            using ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(file);
            return zip.Entries.Select(e => e.FullName).ToList();
        }
        catch (Exception e)
        {
            _logger?.Error(e);
            throw;
        }
    }

    public void ExtractToDirectory(string file, string folder)
    {
        try
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(file, folder);
        }
        catch (Exception e)
        {
            _logger?.Error(e);
            throw;
        }
    }

    public byte[] ReadAllFileBytes(string archivePath, string file)
    {
        try
        {
            using ZipArchive zipArchive = System.IO.Compression.ZipFile.OpenRead(archivePath);

            ZipArchiveEntry zipEntry = zipArchive.GetEntry(file);
            // A missing entry gives an empty array instead of an exception, so the caller cannot
            // tell it apart from an empty file.
            if (zipEntry == null)
            {
                return Array.Empty<byte>();
            }

            using Stream zipStream = zipEntry.Open();
            using var memoryStream = new MemoryStream();
            zipStream.CopyTo(memoryStream);
            return memoryStream.ToArray();
        }
        catch (Exception e)
        {
            _logger?.Error(e);
            throw;
        }
    }
    public string ReadAllFileText(string archivePath, string file)
    {
        try
        {
            byte[] fileBytes = ReadAllFileBytes(archivePath, file);
            // Encoding.Default is UTF-8 on .NET Core but the ANSI code page on .NET Framework, so
            // decoding depends on the runtime.
            return Encoding.Default.GetString(fileBytes);
        }
        catch (Exception e)
        {
            _logger?.Error(e);
            throw;
        }
    }
}
