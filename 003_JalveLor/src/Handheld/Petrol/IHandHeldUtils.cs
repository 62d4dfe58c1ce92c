/*
 * Petrol handheld helper contract: OpenHexFile turns a file path into an IntelHexFileHandle.
 */
using NLog;
using System.Security.Cryptography;
using JalveLor.AlleZo;
using JalveLor.FileSystem;
using JalveLor.Handheld.Petrol.Ehv;

namespace JalveLor.Handheld.Petrol
{
    public interface IHandHeldUtils
    {
        IntelHexFileHandle OpenHexFile(string path);
    }
}
