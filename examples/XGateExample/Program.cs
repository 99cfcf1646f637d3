// The library's example: signs this device in to the gateway, provisions a WireGuard config,
// writes it to netadminx.conf, installs the tunnel on Windows, and revokes the session.
// Usage: dotnet run --project examples/XGateExample -- <gateway-url> <access-token>
using System;
using System.IO;
using NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;

// Needs exactly the gateway URL and the access token, in that order; any other count prints usage
// and exits with code 2.
if (args.Length != 2)
{
    Console.Error.WriteLine("usage: XGateExample <gateway-url> <access-token>");
    return 2;
}

var deviceId = DeviceIdService.BuildDeviceId("netadminx-example");
Console.WriteLine($"device id: {deviceId}");

// The device key is disposed when the program ends; its public half goes to the gateway as base64
// SPKI.
using var deviceKey = DeviceKeyService.GetOrCreate();
var spki = DeviceKeyService.ExportPublicKeySpkiB64(deviceKey);
Console.WriteLine($"device key (SPKI): {spki}");

var client = new XGateClientService(args[0], args[1]);
await client.RegisterAsync(deviceId, spki);
Console.WriteLine("registered");

// Register comes first so the gateway holds the device's public key when verify checks the
// signature over these challenge bytes; the session token from verify is needed by hello,
// provision and revoke.
var (challengeId, challenge) = await client.ChallengeAsync(deviceId);
Console.WriteLine($"challenge {challengeId}: {Convert.ToBase64String(challenge)}");

var (sessionToken, expiresIn) = await client.VerifyAsync(deviceId, challengeId,
    DeviceKeyService.SignChallengeB64(deviceKey, challenge));
Console.WriteLine($"session token: {sessionToken} (expires in {expiresIn} s)");

await client.HelloAsync(deviceId, sessionToken);
Console.WriteLine("hello sent");

var (publicKey, privateKey) = XGateKeyService.Generate();
Console.WriteLine($"WireGuard public key: {publicKey}");

var (conf, templateSha256) = await client.ProvisionWireGuardAsync(deviceId, sessionToken, publicKey);
Console.WriteLine($"config (template SHA-256 {templateSha256}):{Environment.NewLine}{conf}");

var confPath = Path.GetFullPath("netadminx.conf");
// The provisioned config carries no PrivateKey, so the local WireGuard private key is written in
// under the [Interface] header; only the public key was sent to the gateway.
File.WriteAllText(confPath, conf.Replace("[Interface]", "[Interface]\nPrivateKey = " + privateKey));
Console.WriteLine($"wrote {confPath}");

if (OperatingSystem.IsWindows())
{
    XGateTunnelToolsService.EnsureTunnelDisconnected();
    // Any existing tunnel is disconnected first; the path to wireguard.exe is fixed here.
    XGateTunnelToolsService.ConnectTunnel(@"C:\Program Files\WireGuard\wireguard.exe", confPath);
    Console.WriteLine("tunnel installed");
}

await client.RevokeAsync(deviceId, sessionToken);
Console.WriteLine("session revoked");
return 0;
