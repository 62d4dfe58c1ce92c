/*
 * Picks Cbor for paths ending in .cbor, .cbor.gz or .cbor.gzip (case-sensitive), and Json for any
 * other path.
 */
using System;

namespace JalveLor.AlleZo.EmbeddedConfig;

public static class ConfigFormatExtensions
{
    public static ConfigFormat GetFormatFromFileName(string localInputPath)
    {
        return localInputPath.EndsWith(".cbor") || localInputPath.EndsWith(".cbor.gz") || localInputPath.EndsWith(".cbor.gzip") ? ConfigFormat.Cbor : ConfigFormat.Json;
    }
}
