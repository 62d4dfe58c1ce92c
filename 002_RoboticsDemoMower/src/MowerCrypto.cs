/*
 * Signs authentication challenges with an RSA private key read from a PEM file in the current
 * working directory. The key text is found once and kept in a static field. IsAvailable runs the
 * same lookup, so a caller can check for a key before signing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using NLog;
using Robotics.DemoMower.Exceptions;

namespace Robotics.DemoMower;

internal static class MowerCrypto
{
    private static string? _testPrivateKey;
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public static byte[] SignChallenge(byte[] challenge)
    {
        if (!TryGetTestPrivateKey(out var pem))
        {
            throw ThrowHelper.FatalException("Could not find private test key for signing challenge");
        }

        // A new RSA instance is made for each call and disposed on return. The signature is
        // SHA-256 with PKCS#1 v1.5 padding over the raw challenge bytes.
        using var rsa = RSA.Create();
        rsa.ImportFromPem(pem);

        // Sign the data
        return rsa.SignData(
            challenge,
            HashAlgorithmName.SHA256,
            RSASignaturePadding.Pkcs1
        );
    }

    public static bool IsAvailable()
    {
        return TryGetTestPrivateKey(out _);
    }

    private static bool TryGetTestPrivateKey([NotNullWhen(true)] out string? testPrivateKey)
    {
        if (_testPrivateKey != null)
        {
            testPrivateKey = _testPrivateKey;
            return true;
        }

        // Only the top level of the working directory is searched. A failed search is not cached,
        // so each later call scans again.
        var files = Directory.GetFiles(".", "*.pem", SearchOption.TopDirectoryOnly);
        if (files.Length == 0)
        {
            Logger.Error("No PEM files found in directory");
            testPrivateKey = null;
            return false;
        }

        var pemFile = files[0];

        if (files.Length > 1)
        {
            Logger.Warn("Multiple PEM files found in directory, using the first one: {file}", pemFile);
        }
        else
        {
            Logger.Info("Found PEM file: {file}", pemFile);
        }

        testPrivateKey = File.ReadAllText(pemFile);
        _testPrivateKey = testPrivateKey;
        return true;
    }
}
