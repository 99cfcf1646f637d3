// Stand-in for the XGate gateway, the server that XGateClientService talks to and that can't be
// had here. Written from the client's calls alone: device registration, challenge and signature
// verification, sessions, and WireGuard provisioning, all kept in memory for one run.
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NSec.Cryptography;

namespace XGateGateway;

public record DeviceRequest(string DeviceId, string? PkSpkiB64, string? ChallengeId, string? SignatureB64,
    string? DeviceSessionToken, string? ClientPublicKey);

public static class GatewayApp
{
    private const int SessionSeconds = 3600;

    /// <summary>The one WireGuard client config template; the client adds its own PrivateKey.</summary>
    private const string ConfigTemplate = """
        [Interface]
        Address = {address}/32

        [Peer]
        PublicKey = {gateway_public_key}
        AllowedIPs = {allowed_ips}
        Endpoint = {endpoint}
        PersistentKeepalive = 25

        """;

    private record Challenge(string DeviceId, byte[] Bytes);
    private record Session(string DeviceId, DateTimeOffset ExpiresAt);
    private record Peer(string Address, string PublicKey);

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds the gateway from command-line args: --urls, --AccessToken, and optionally
    /// --WgSubnetPrefix (default 10.66.0.) and --WgPort (default 51820).</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
        var app = builder.Build();

        var accessToken = app.Configuration["AccessToken"]
            ?? throw new InvalidOperationException("Start the gateway with --AccessToken <token>.");
        var subnetPrefix = app.Configuration["WgSubnetPrefix"] ?? "10.66.0.";
        var wgPort = app.Configuration["WgPort"] ?? "51820";

        using var gatewayKey = Key.Create(KeyAgreementAlgorithm.X25519);
        var gatewayPublicKey = Convert.ToBase64String(gatewayKey.PublicKey.Export(KeyBlobFormat.RawPublicKey));
        var templateSha256 = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(ConfigTemplate))).ToLowerInvariant();

        var devices = new ConcurrentDictionary<string, ECDsa>();
        var challenges = new ConcurrentDictionary<string, Challenge>();
        var sessions = new ConcurrentDictionary<string, Session>();
        var peers = new ConcurrentDictionary<string, Peer>();
        var lastHost = 1;

        bool IsLive(DeviceRequest r) => r.DeviceSessionToken is not null
            && sessions.TryGetValue(r.DeviceSessionToken, out var s)
            && s.DeviceId == r.DeviceId && s.ExpiresAt > DateTimeOffset.UtcNow;

        app.Use(async (ctx, next) =>
        {
            if (ctx.Request.Headers.Authorization.ToString() != "Bearer " + accessToken)
                ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
            else
                await next();
        });

        app.MapPost("/api/device/register", (DeviceRequest r) =>
        {
            var key = ECDsa.Create();
            try { key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(r.PkSpkiB64 ?? ""), out _); }
            catch (Exception e) when (e is FormatException or CryptographicException)
            {
                return Results.BadRequest("pk_spki_b64 is not an SPKI public key");
            }
            devices[r.DeviceId] = key;
            return Results.Ok();
        });

        app.MapPost("/api/device/challenge", (DeviceRequest r) =>
        {
            if (!devices.ContainsKey(r.DeviceId))
                return Results.NotFound("device not registered");
            var id = Guid.NewGuid().ToString("N");
            var bytes = RandomNumberGenerator.GetBytes(32);
            challenges[id] = new Challenge(r.DeviceId, bytes);
            return Results.Ok(new { ChallengeId = id, ChallengeB64 = Convert.ToBase64String(bytes) });
        });

        app.MapPost("/api/device/verify", (DeviceRequest r) =>
        {
            if (r.ChallengeId is null || !challenges.TryGetValue(r.ChallengeId, out var challenge)
                || challenge.DeviceId != r.DeviceId || !challenges.TryRemove(r.ChallengeId, out _))
                return Results.Text("unknown or used challenge", statusCode: StatusCodes.Status401Unauthorized);

            bool valid;
            try
            {
                valid = devices.TryGetValue(r.DeviceId, out var key) && key.VerifyData(challenge.Bytes,
                    Convert.FromBase64String(r.SignatureB64 ?? ""), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
            }
            catch (FormatException) { valid = false; }
            if (!valid)
                return Results.Text("bad signature", statusCode: StatusCodes.Status401Unauthorized);

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            sessions[token] = new Session(r.DeviceId, DateTimeOffset.UtcNow.AddSeconds(SessionSeconds));
            return Results.Ok(new { DeviceSessionToken = token, SessionExpiresIn = SessionSeconds });
        });

        app.MapPost("/api/device/hello", (DeviceRequest r) => IsLive(r) ? Results.Ok() : Results.Unauthorized());

        app.MapPost("/api/device/revoke", (DeviceRequest r) =>
            IsLive(r) && sessions.TryRemove(r.DeviceSessionToken!, out _) ? Results.Ok() : Results.Unauthorized());

        app.MapPost("/api/wg/provision", (DeviceRequest r, HttpContext ctx) =>
        {
            if (!IsLive(r))
                return Results.Unauthorized();
            byte[] clientKey;
            try { clientKey = Convert.FromBase64String(r.ClientPublicKey ?? ""); }
            catch (FormatException) { clientKey = Array.Empty<byte>(); }
            if (clientKey.Length != 32)
                return Results.BadRequest("client_public_key must be base64 of 32 bytes");

            var peer = peers.AddOrUpdate(r.DeviceId,
                _ => new Peer(subnetPrefix + Interlocked.Increment(ref lastHost), r.ClientPublicKey!),
                (_, old) => old with { PublicKey = r.ClientPublicKey! });
            var conf = ConfigTemplate
                .Replace("{address}", peer.Address)
                .Replace("{gateway_public_key}", gatewayPublicKey)
                .Replace("{allowed_ips}", subnetPrefix + "0/24")
                .Replace("{endpoint}", ctx.Request.Host.Host + ":" + wgPort);
            ctx.Response.Headers["X-Config-Template-SHA256"] = templateSha256;
            return Results.Text(conf, "text/plain");
        });

        return app;
    }
}
