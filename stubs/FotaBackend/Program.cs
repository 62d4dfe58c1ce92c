// Starts the FOTA backend stand-in (see FotaBackendServer.cs) on loopback:
//   dotnet run --project stubs/FotaBackend -- <port> <folder>
// It writes the mower's test key (fota-test-key.pem) and the backend's certificate (fota-backend.crt) into <folder>:
// start the demo mower from that folder (MowerCrypto signs with the *.pem it finds there), with Fota.HostName
// "localhost" and Fota.Port <port>, on a machine that trusts fota-backend.crt.
using System.Security.Cryptography;
using FotaBackend;

var port = args.Length > 0 ? int.Parse(args[0]) : 4433;
var folder = args.Length > 1 ? args[1] : ".";
var (mowerKey, certificate) = FotaBackendServer.CreateTestCredentials();
File.WriteAllText(Path.Combine(folder, "fota-test-key.pem"), mowerKey.ExportRSAPrivateKeyPem());
File.WriteAllText(Path.Combine(folder, "fota-backend.crt"), certificate.ExportCertificatePem());
using var publicKey = RSA.Create(mowerKey.ExportParameters(false));
using var server = new FotaBackendServer(certificate, publicKey, port);
server.Start();
Console.WriteLine($"FOTA backend stand-in on localhost:{server.Port}");
var (serialNumber, accepted) = await server.Registration;
Console.WriteLine($"Mower {serialNumber} registered: {(accepted ? "accepted" : "refused")}");
await Task.Delay(Timeout.Infinite);
