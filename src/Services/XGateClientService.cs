/*
 * Calls device endpoints of a server over HTTP with a bearer access token. Data flows between the
 * calls. RegisterAsync uploads the device id and public key, and ChallengeAsync returns a
 * challenge id and bytes. VerifyAsync sends the signed challenge and returns a device session
 * token, which HelloAsync, RevokeAsync and ProvisionWireGuardAsync send back. Each call posts a
 * JSON body with snake_case keys to a path under the base URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;

public class XGateClientService
{
   private readonly HttpClient _http;
    private readonly string _baseUrl;

    /// <summary>
    /// Trailing slashes are trimmed so paths join with a single slash; a base ending in / loses it.
    /// Each instance owns its own HttpClient, and the token goes on every request.
    /// </summary>
    public XGateClientService(string baseUrl, string accessToken)
    {
        _baseUrl = baseUrl.TrimEnd('/');
        _http = new HttpClient();
        _http.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", accessToken);
    }

    public async Task RegisterAsync(string deviceId, string publicKeySpkiB64)
    {
        (await _http.PostAsJsonAsync(_baseUrl + "/api/device/register", new
        {
            device_id = deviceId,
            pk_spki_b64 = publicKeySpkiB64
        })).EnsureSuccessStatusCode();
    }

    public async Task<(string challengeId, byte[] challenge)> ChallengeAsync(string deviceId)
    {
        var resp = await _http.PostAsJsonAsync(_baseUrl + "/api/device/challenge", new { device_id = deviceId });
        // A non-success status throws HttpRequestException; a missing property or invalid base64
        // in the reply also throws.
        resp.EnsureSuccessStatusCode();

        using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync());
        var ch = doc.RootElement.GetProperty("challenge_id").GetString()!;
        var b64 = doc.RootElement.GetProperty("challenge_b64").GetString()!;
        return (ch, Convert.FromBase64String(b64));
    }

    public async Task<(string sessionToken, int expiresIn)> VerifyAsync(string deviceId, string challengeId, string signatureB64)
    {
        var resp = await _http.PostAsJsonAsync(_baseUrl + "/api/device/verify", new
        {
            device_id = deviceId,
            challenge_id = challengeId,
            signature_b64 = signatureB64
        });
        // The body is read before the status check so that the thrown message includes the
        // server's reply.
        var content = await resp.Content.ReadAsStringAsync();
        if (!resp.IsSuccessStatusCode)
            throw new Exception($"Verify failed: {(int)resp.StatusCode} {resp.ReasonPhrase} body={content}");

        using var doc = JsonDocument.Parse(content);
        var token = doc.RootElement.GetProperty("device_session_token").GetString()!;
        // session_expires_in is optional and becomes 0 when absent.
        var expires = doc.RootElement.TryGetProperty("session_expires_in", out var exp) ? exp.GetInt32() : 0;
        return (token, expires);
    }

    public async Task HelloAsync(string deviceId, string deviceSessionToken)
    {
        // opsional, cuma health check + touch
        var resp = await _http.PostAsJsonAsync(_baseUrl + "/api/device/hello", new
        {
            device_id = deviceId,
            device_session_token = deviceSessionToken
        });
        // A failed hello does not throw: the body is read and discarded, and the call completes
        // normally.
        if (!resp.IsSuccessStatusCode)
            await resp.Content.ReadAsStringAsync();
    }

    public async Task RevokeAsync(string deviceId, string deviceSessionToken)
    {
        var resp = await _http.PostAsJsonAsync(_baseUrl + "/api/device/revoke", new
        {
            device_id = deviceId,
            device_session_token = deviceSessionToken
        });

        if (!resp.IsSuccessStatusCode)
        {
            var content = await resp.Content.ReadAsStringAsync();
            throw new Exception($"Revoke failed: {(int)resp.StatusCode} {resp.ReasonPhrase} body={content}");
        }
    }

    public async Task<(string confText, string templateSha256)> ProvisionWireGuardAsync(
    string deviceId,
    string deviceSessionToken,
    string clientPublicKey)
    {
        using var req = new HttpRequestMessage(HttpMethod.Post, $"{_baseUrl}/api/wg/provision")
        {
            Content = JsonContent.Create(new
            {
                device_id = deviceId,
                device_session_token = deviceSessionToken,
                client_public_key = clientPublicKey
            })
        };

        // ResponseHeadersRead returns once headers arrive, so the status and header checks run
        // before the config body is read.
        using var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead);

        if (!resp.IsSuccessStatusCode)
        {
            var errBody = await resp.Content.ReadAsStringAsync();
            throw new Exception($"WG provision failed: {(int)resp.StatusCode} {errBody}");
        }

        // GetValues throws if the response lacks this header; when there are several values, only
        // the first is used.
        var sha = resp.Headers.GetValues("X-Config-Template-SHA256").First();
        var conf = await resp.Content.ReadAsStreamAsync();
        using var reader = new StreamReader(conf, Encoding.UTF8);
        var confText = await reader.ReadToEndAsync();

        return (confText, sha);
    }
}
