/*
 * Result that carries a raw attribute byte array alongside what BaseResult holds.
 */
using JalveLor.NativeAttributes.Models;

namespace JalveLor.NativeAttributes.Models
{
    public class NativeAttributeBinaryResult : BaseResult
    {
        public byte[] Data { get; set; }
    }
}
