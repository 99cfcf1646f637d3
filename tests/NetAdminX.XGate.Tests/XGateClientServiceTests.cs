/*
 * Drives XGateClientService through register, challenge, verify, hello, provision and revoke, then
 * through the gateway's refusals. xUnit builds a new instance for every test, so InitializeAsync
 * gives each test its own gateway with empty in-memory state.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;
using Xunit;
using XGateGateway;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Tests;

/// <summary>Runs XGateClientService against the gateway stand-in of stubs/, started in-process.</summary>
public class XGateClientServiceTests : IAsyncLifetime
{
    private const string AccessToken = "test-access-token";
    private WebApplication _gateway = null!;
    private XGateClientService _client = null!;

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port, so the client takes its address from Urls once
        // StartAsync has bound it; both sides share AccessToken, or the gateway answers 401.
        _gateway = GatewayApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--AccessToken", AccessToken });
        await _gateway.StartAsync();
        _client = new XGateClientService(_gateway.Urls.First(), AccessToken);
    }

    public async Task DisposeAsync() => await _gateway.DisposeAsync();

    [Fact]
    public async Task SignInAndProvision_GiveAWireGuardConfigUntilRevoked()
    {
        var deviceId = DeviceIdService.BuildDeviceId("tests");
        var deviceKey = DeviceKeyService.GetOrCreate();
        await _client.RegisterAsync(deviceId, DeviceKeyService.ExportPublicKeySpkiB64(deviceKey));
        var (challengeId, challenge) = await _client.ChallengeAsync(deviceId);
        var (token, expiresIn) = await _client.VerifyAsync(deviceId, challengeId,
            DeviceKeyService.SignChallengeB64(deviceKey, challenge));
        await _client.HelloAsync(deviceId, token);
        var (publicKey, _) = XGateKeyService.Generate();

        var (conf, templateSha256) = await _client.ProvisionWireGuardAsync(deviceId, token, publicKey);

        Assert.True(expiresIn > 0);
        Assert.Contains("[Interface]", conf);
        Assert.Contains("[Peer]", conf);
        Assert.Matches("^[0-9a-f]{64}$", templateSha256);

        await _client.RevokeAsync(deviceId, token);
        // Revoke removed the session, so provisioning with the same token is refused.
        await Assert.ThrowsAnyAsync<Exception>(() => _client.ProvisionWireGuardAsync(deviceId, token, publicKey));
    }

    [Fact]
    public async Task ClientErrorPaths()
    {
        // A random id this gateway hasn't seen, so the first challenge is answered 404 and
        // surfaces as HttpRequestException.
        var deviceId = Guid.NewGuid().ToString("N");
        var deviceKey = DeviceKeyService.GetOrCreate();

        await Assert.ThrowsAsync<HttpRequestException>(() => _client.ChallengeAsync(deviceId));

        await _client.RegisterAsync(deviceId, DeviceKeyService.ExportPublicKeySpkiB64(deviceKey));
        var (challengeId, _) = await _client.ChallengeAsync(deviceId);
        // A valid signature over bytes other than the challenge, so verify fails with 401.
        var wrongSignature = DeviceKeyService.SignChallengeB64(deviceKey, new byte[] { 1, 2, 3 });
        var verifyError = await Assert.ThrowsAnyAsync<Exception>(() => _client.VerifyAsync(deviceId, challengeId, wrongSignature));
        Assert.StartsWith("Verify failed: 401", verifyError.Message);

        // The gateway answers 401 for an unknown session, yet the test expects HelloAsync to
        // return without throwing.
        await _client.HelloAsync(deviceId, "no-such-session");

        // A wrong access token is stopped by the gateway's bearer check before any endpoint runs.
        var stranger = new XGateClientService(_gateway.Urls.First(), "wrong-token");
        await Assert.ThrowsAsync<HttpRequestException>(() => stranger.RegisterAsync(deviceId, DeviceKeyService.ExportPublicKeySpkiB64(deviceKey)));
    }
}
