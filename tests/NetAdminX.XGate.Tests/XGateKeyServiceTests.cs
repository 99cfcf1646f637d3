/*
 * Checks that Generate returns base64 of 32-byte raw X25519 keys whose public half matches the one
 * NSec derives from the private half, and that a second call gives a different pair.
 */
using System;
using NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;
using NSec.Cryptography;
using Xunit;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Tests;

public class XGateKeyServiceTests
{
    [Fact]
    public void Generate_GivesAFreshX25519PairAsBase64Of32Bytes()
    {
        var (publicKeyB64, privateKeyB64) = XGateKeyService.Generate();

        Assert.Equal(32, Convert.FromBase64String(publicKeyB64).Length);
        Assert.Equal(32, Convert.FromBase64String(privateKeyB64).Length);
        // Importing the private key and re-exporting its public key shows that the two halves
        // belong together.
        using var key = Key.Import(KeyAgreementAlgorithm.X25519, Convert.FromBase64String(privateKeyB64),
            KeyBlobFormat.RawPrivateKey);
        Assert.Equal(publicKeyB64, Convert.ToBase64String(key.PublicKey.Export(KeyBlobFormat.RawPublicKey)));

        var other = XGateKeyService.Generate();
        Assert.NotEqual(publicKeyB64, other.PublicKeyB64);
        Assert.NotEqual(privateKeyB64, other.PrivateKeyB64);
    }
}
