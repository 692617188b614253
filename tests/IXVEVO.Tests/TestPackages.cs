/*
 * Builds JSON package texts for one fresh 2048-bit RSA key. The constructor derives the prime
 * bytes and the key id. PvtKey encodes the primes for each KeyAlgoType, and Enrollment and
 * Challenge put these into dictionaries that With adjusts by name before serializing.
 * EnrollmentDataV2 makes Base64 KeyEnrollmentData text without using any key.
 */
using System.Security.Cryptography;
using System.Text;
using IXVEVO.SureAdmin.Core;
using Newtonsoft.Json;

namespace IXVEVO.Tests;

/// <summary>
/// An RSA-2048 key and the package texts made from it in the format shared/DESIGN.md defines.
/// </summary>
public sealed class TestKey
{
    private readonly RSA rsa = RSA.Create(2048);

    public TestKey()
    {
        RSAParameters parameters = rsa.ExportParameters(true);
        // P and Q of a 2048-bit key are 128 bytes each, so Primes is 256 bytes. KeyId is the
        // Base64 of a 32-byte SHA-256, which is 44 characters.
        Primes = parameters.P!.Concat(parameters.Q!).ToArray();
        KeyId = Convert.ToBase64String(SHA256.HashData(parameters.Modulus!));
    }

    public byte[] Primes { get; }

    public string KeyId { get; }

    public string PvtKey(KeyAlgoType algo, string? passphrase = null)
    {
        switch (algo)
        {
            case KeyAlgoType.PrimesWithTamperProof:
            case KeyAlgoType.PrimesWithTamperProofAndHighIteration:
                // The tamper-proof forms append SHA-256 of the primes, giving 256 + 32 = 288
                // bytes.
                return Convert.ToBase64String(Primes.Concat(SHA256.HashData(Primes)).ToArray());
            case KeyAlgoType.EncryptedPrimes:
            case KeyAlgoType.EncryptedPrimesWithTamperProof:
            case KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration:
                byte[] salt = RandomNumberGenerator.GetBytes(16), iv = RandomNumberGenerator.GetBytes(16);
                int iterations = algo == KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration ? 100000 : 10000;
                // The passphrase must be given for these cases. PBKDF2 derives 64 bytes: the first
                // 32 are the AES-256 key and the last 32 are the HMAC key.
                byte[] keys = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passphrase!), salt, iterations, HashAlgorithmName.SHA256, 64);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = keys[..32];
                    // CBC with the default PKCS7 padding turns 256 bytes into 272, so the body is
                    // 16 salt + 16 IV + 272 = 304 bytes. The HMAC over the whole body adds 32
                    // more, except for plain EncryptedPrimes.
                    byte[] body = salt.Concat(iv).Concat(aes.EncryptCbc(Primes, iv)).ToArray();
                    byte[] mac = algo == KeyAlgoType.EncryptedPrimes ? Array.Empty<byte>() : HMACSHA256.HashData(keys[32..], body);
                    return Convert.ToBase64String(body.Concat(mac).ToArray());
                }
            default:
                // UnencryptedPrimes and any other value give the raw 256 prime bytes.
                return Convert.ToBase64String(Primes);
        }
    }

    /// <summary>
    /// A central enrollment package (Type 2); fields may be overridden or removed (null).
    /// </summary>
    public string Enrollment(KeyAlgoType algo = KeyAlgoType.UnencryptedPrimes, string? passphrase = null, string type = "2", params (string Name, object? Value)[] fields)
    {
        var package = new Dictionary<string, object?>
        {
            ["Ver"] = "1", ["Type"] = type, ["KeyId"] = KeyId, ["dPIN"] = "6", ["KeyAlgo"] = ((int)algo).ToString(),
            ["PvtKey"] = PvtKey(algo, passphrase), ["KeyName"] = "Laptop key", ["KeyBkupEn"] = "0", ["CanModKeyBkup"] = "0", ["CanExport"] = "0",
            ["Model"] = "Model", ["SerNum"] = "SN1",
        };
        return With(package, fields);
    }

    /// <summary>
    /// A challenge-response package (Type 3) whose ePIN carries pin, encrypted for this key.
    /// </summary>
    public string Challenge(string pin = "12345678", params (string Name, object? Value)[] fields)
    {
        var package = new Dictionary<string, object?>
        {
            ["Ver"] = "1", ["Type"] = "3", ["KeyId"] = KeyId, ["dPIN"] = "8", ["SerNum"] = "SN1",
            ["ePIN"] = Convert.ToBase64String(rsa.Encrypt(Encoding.ASCII.GetBytes(pin), RSAEncryptionPadding.OaepSHA256)),
        };
        return With(package, fields);
    }

    /// <summary>
    /// KeyEnrollmentData version 2 naming a directory group and, when given, a key server.
    /// </summary>
    public static string EnrollmentDataV2(string group, string? kmsUrl, params string[] scopes)
    {
        // Without a key server URL the JSON holds only ADG. Either way the result is the Base64 of
        // "2?" followed by the JSON.
        object json = kmsUrl is null ? new { ADG = group } : new { ADG = group, KMS = new { URL = kmsUrl, Scopes = scopes } };
        return Convert.ToBase64String(Encoding.ASCII.GetBytes("2?" + JsonConvert.SerializeObject(json)));
    }

    private static string With(Dictionary<string, object?> package, (string Name, object? Value)[] fields)
    {
        foreach (var (name, value) in fields)
        {
            // Fields apply in order, so a later duplicate wins. A null value drops the field, and
            // an unknown name is added.
            if (value is null) package.Remove(name); else package[name] = value;
        }

        return JsonConvert.SerializeObject(package);
    }
}
