/*
 * Generates an X25519 key-agreement pair with NSec and returns both halves as base64 of their
 * 32-byte raw forms, 44 characters each.
 */
using NSec.Cryptography;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;

public static class XGateKeyService
{
    public static (string PublicKeyB64, string PrivateKeyB64) Generate()
    {
        var algorithm = KeyAgreementAlgorithm.X25519;

        // Plaintext export must be allowed, or exporting the raw private key fails.
        using var key = new Key(algorithm, new KeyCreationParameters
        {
            ExportPolicy = KeyExportPolicies.AllowPlaintextExport
        });

        // RAW формат (ровно 32 байта)
        var privateKeyRaw = key.Export(KeyBlobFormat.RawPrivateKey);
        var publicKeyRaw = key.Export(KeyBlobFormat.RawPublicKey);

        var privateKeyB64 = System.Convert.ToBase64String(privateKeyRaw);
        var publicKeyB64 = System.Convert.ToBase64String(publicKeyRaw);

        return (publicKeyB64, privateKeyB64);
    }
}
