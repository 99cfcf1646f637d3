/*
 * Exercises the persisted device key: GetOrCreate reuses devicekey.p256, replaces a corrupted file
 * with a working, persisted key, and signs in DER that verifies against the exported SPKI.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;
using Xunit;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Tests;

public class DeviceKeyServiceTests
{
    /// <summary>
    /// On Linux ApplicationData follows XDG_CONFIG_HOME, which TestSetup points at a temporary
    /// folder.
    /// </summary>
    private static readonly string KeyFile =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "NetAdminX", "devicekey.p256");

    [Fact]
    public void GetOrCreate_ReusesThePersistedKey()
    {
        var first = DeviceKeyService.ExportPublicKeySpkiB64(DeviceKeyService.GetOrCreate());
        var second = DeviceKeyService.ExportPublicKeySpkiB64(DeviceKeyService.GetOrCreate());

        Assert.Equal(first, second);
        Assert.True(File.Exists(KeyFile));
        // File.GetUnixFileMode isn't supported on Windows; elsewhere the key file must be readable
        // and writable by its owner only.
        if (!OperatingSystem.IsWindows())
            Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(KeyFile));
    }

    [Fact]
    public void GetOrCreate_ReplacesACorruptedKeyFileWithAWorkingKey()
    {
        DeviceKeyService.GetOrCreate();
        // Four bytes that are no key, so the next GetOrCreate has to recover instead of failing.
        File.WriteAllBytes(KeyFile, new byte[] { 1, 2, 3, 4 });

        var key = DeviceKeyService.GetOrCreate();
        var challenge = new byte[] { 9, 8, 7 };
        var signature = Convert.FromBase64String(DeviceKeyService.SignChallengeB64(key, challenge));

        Assert.True(key.VerifyData(challenge, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
        Assert.Equal(DeviceKeyService.ExportPublicKeySpkiB64(key),
            DeviceKeyService.ExportPublicKeySpkiB64(DeviceKeyService.GetOrCreate()));
    }

    [Fact]
    public void SignChallengeB64_GivesDerSignaturesThatVerifyAgainstTheExportedKey()
    {
        var key = DeviceKeyService.GetOrCreate();
        using var verifier = ECDsa.Create();
        verifier.ImportSubjectPublicKeyInfo(Convert.FromBase64String(DeviceKeyService.ExportPublicKeySpkiB64(key)), out _);

        // DER stores r and s as minimal signed integers: a 32-byte value with its top bit set
        // gains a zero byte (33), one starting with zero bytes shrinks; the loop signs new data
        // until both shapes have verified.
        bool sawPaddedInteger = false, sawTrimmedInteger = false;
        for (int i = 0; i < 5000 && !(sawPaddedInteger && sawTrimmedInteger); i++)
        {
            var challenge = BitConverter.GetBytes(i);
            var der = Convert.FromBase64String(DeviceKeyService.SignChallengeB64(key, challenge));

            Assert.True(verifier.VerifyData(challenge, der, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence));
            // Layout is 30 len 02 rLen r 02 sLen s, so der[3] is r's length and s's length sits at
            // 5 + rLen, e.g. der[38] when r has 33 bytes.
            int rLen = der[3], sLen = der[5 + rLen];
            sawPaddedInteger |= rLen == 33 || sLen == 33;
            sawTrimmedInteger |= rLen < 32 || sLen < 32;
        }

        Assert.True(sawPaddedInteger && sawTrimmedInteger);
    }
}
