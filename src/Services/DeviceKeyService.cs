/*
 * Keeps one persisted P-256 ECDSA signing key and signs challenges with it. GetOrCreate prefers a
 * non-exportable key in the Windows Platform Crypto Provider; otherwise it loads or creates a
 * PKCS#8 key file under ApplicationData. ExportPublicKeySpkiB64 returns the public half as base64
 * SPKI. SignChallengeB64 signs data and re-encodes the fixed-size signature as DER through
 * ConvertP1363ToDer and EncodeDerInteger.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace NetAdminX.App.Service.XGateFeature.XGateCatalouge.Services;

public static class DeviceKeyService
{
    /// <summary>
    /// Name of the persisted CNG key; GetOrCreate opens it when present, so repeated calls reuse
    /// the same key.
    /// </summary>
    private const string KeyName = "NetAdminDeviceKey";
    // ✅ fallback storage for non-Windows or if CNG PlatformCrypto unavailable
    private static readonly string KeyFile =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "NetAdminX", "devicekey.p256");

    /// <summary>
    /// Splits the r||s signature in half and wraps the two DER integers in a SEQUENCE (0x30). For
    /// P-256 the input is 64 bytes and each integer is at most 2 + 33 = 35 bytes. The total of at
    /// most 70 therefore fits the single short-form length byte, which covers only lengths below
    /// 128.
    /// </summary>
    private static byte[] ConvertP1363ToDer(byte[] p1363)
    {
        int half = p1363.Length / 2;
        var r = new byte[half];
        var s = new byte[half];
        Buffer.BlockCopy(p1363, 0, r, 0, half);
        Buffer.BlockCopy(p1363, half, s, 0, half);

        byte[] rDer = EncodeDerInteger(r);
        byte[] sDer = EncodeDerInteger(s);

        int totalLen = rDer.Length + sDer.Length;
        return new byte[] { 0x30, (byte)totalLen }.Concat(rDer).Concat(sDer).ToArray();
    }

    private static byte[] EncodeDerInteger(byte[] x)
    {
        // Drops leading zero bytes but always keeps the last byte, so an all-zero value still
        // encodes as one 0x00.
        int i = 0;
        while (i < x.Length - 1 && x[i] == 0) i++;
        var trimmed = x.Skip(i).ToArray();

        // если старший бит выставлен -> добавляем ведущий 0
        if ((trimmed[0] & 0x80) != 0)
            trimmed = new byte[] { 0x00 }.Concat(trimmed).ToArray();

        // Tag 0x02 marks an INTEGER. Example: 00 00 8F 12 trims to 8F 12, gains a leading 00
        // because its top bit is set, and becomes 02 03 00 8F 12.
        return new byte[] { 0x02, (byte)trimmed.Length }.Concat(trimmed).ToArray();
    }

    /// <summary>
    /// Windows: tries TPM (Microsoft Platform Crypto Provider). On failure uses software key in ApplicationData.
    /// Other OS: stores a P-256 key in ApplicationData (file).
    /// </summary>
    public static ECDsa GetOrCreate()
    {
        ECDsa? result = null;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            try
            {
                var tpmProvider = CngProvider.MicrosoftPlatformCryptoProvider;

                CngKey tpmKey;
                // Reuses the existing key; otherwise creates one that can only sign and whose
                // private part cannot be exported.
                if (CngKey.Exists(KeyName, tpmProvider))
                {
                    tpmKey = CngKey.Open(KeyName, tpmProvider);
                }
                else
                {
                    var creationParams = new CngKeyCreationParameters
                    {
                        Provider = tpmProvider,
                        ExportPolicy = CngExportPolicies.None,
                        KeyUsage = CngKeyUsages.Signing
                    };

                    tpmKey = CngKey.Create(CngAlgorithm.ECDsaP256, KeyName, creationParams);
                }

                result = new ECDsaCng(tpmKey)
                {
                    HashAlgorithm = CngAlgorithm.Sha256
                };
            }
            catch (CryptographicException)
            {
                // TPM not available or broken -> fall through to software key
            }
        }

        // Reached off Windows or after a CryptographicException above; other exception types are
        // not caught there and propagate.
        if (result == null)
        {
            // Software key: persisted in ApplicationData
            Directory.CreateDirectory(Path.GetDirectoryName(KeyFile)!);

            if (File.Exists(KeyFile))
            {
                // Any failure reading or importing the file deletes it on a best-effort basis, so
                // the block below writes a fresh key.
                try
                {
                    var keyBytes = File.ReadAllBytes(KeyFile);
                    var ec = ECDsa.Create();
                    ec.ImportPkcs8PrivateKey(keyBytes, out _);
                    result = ec;
                }
                catch
                {
                    // corrupted file -> recreate
                    try { File.Delete(KeyFile); } catch { }
                }
            }

            if (result == null)
            {
                var ec = ECDsa.Create(ECCurve.NamedCurves.nistP256);
                var keyBytes = ec.ExportPkcs8PrivateKey();
                // The private key is written unencrypted as PKCS#8 under ApplicationData; off
                // Windows the file is created readable and writable by its owner alone.
                var options = new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.Write };
                if (!OperatingSystem.IsWindows())
                    options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
                // FileMode.Create overwrites any file left behind. The returned ECDsa is
                // disposable and is not disposed here.
                using (var fs = new FileStream(KeyFile, options))
                    fs.Write(keyBytes);
                result = ec;
            }
        }

        return result;
    }

    public static string ExportPublicKeySpkiB64(ECDsa ecdsa)
        => Convert.ToBase64String(ecdsa.ExportSubjectPublicKeyInfo());

    public static string SignChallengeB64(ECDsa ecdsa, byte[] challenge)
    {
        // The fixed-field format yields r||s, 64 bytes for P-256, which ConvertP1363ToDer turns
        // into an ASN.1 SEQUENCE before base64 encoding.
        var p1363 = ecdsa.SignData(challenge, HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
        var der = ConvertP1363ToDer(p1363); // <-- ВОТ ЭТО ГЛАВНОЕ
        return Convert.ToBase64String(der);
    }
}
