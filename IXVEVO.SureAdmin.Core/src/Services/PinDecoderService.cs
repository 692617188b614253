/*
 * Validates enrollment packages and derives PINs from the RSA key they carry. Every public method
 * relies on ReadPrimes, which Base64-decodes PvtKey and unwraps it according to KeyAlgoType: as
 * is, checked against a SHA-256 tail, or decrypted with the passphrase through Decrypt. ReadPrimes
 * accepts the 256-byte P‖Q only when the Base64 SHA-256 of the 256-byte modulus P×Q equals KeyId.
 * It reports a private KeyResult, which each public method maps onto its own status. The
 * enrollment PIN is an HOTP of the hashed primes, and the unlock PIN is the challenge's ePIN
 * decrypted with a key rebuilt by CreateRsa.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.SureAdmin.Core.Interfaces;
using IXVEVO.SureAdmin.Core.Models;

namespace IXVEVO.SureAdmin.Core.Services
{
    /// <summary>
    /// Reads the RSA-2048 primes P and Q from an enrollment package's PvtKey, in the form its
    /// KeyAlgo names, checks them against the KeyId, and derives the enrollment PIN (HOTP) or
    /// decrypts a challenge's ePIN (RSA-OAEP-SHA256) with them.
    /// </summary>
    public class PinDecoderService : IPinDecoderService
    {
        /// <summary>
        /// Each prime is 128 bytes (1024 bits) and the modulus is 256 bytes. HashLength is both the
        /// SHA-256 output size and the size of each derived key.
        /// </summary>
        private const int PrimeLength = 128;
        private const int ModulusLength = 256;
        private const int SaltLength = 16;
        private const int IvLength = 16;
        private const int HashLength = 32;
        /// <summary>
        /// PBKDF2 iteration counts. Only EncryptedPrimesWithTamperProofAndHighIteration uses the
        /// higher count.
        /// </summary>
        private const int Iterations = 10000;
        private const int HighIterations = 100000;
        /// <summary>
        /// Used only to rebuild the private key, because the KeyId covers the modulus alone.
        /// </summary>
        private static readonly BigInteger PublicExponent = 65537;

        private readonly IHotpService hotpService;

        /// <summary>
        /// What reading a package's key gave; each public method maps it onto its own status.
        /// </summary>
        private enum KeyResult
        {
            Valid,
            Undecodable,
            PassPhraseMissing,
            WrongPassPhrase,
            Tampered,
        }

        public PinDecoderService(IHotpService hotpService)
        {
            this.hotpService = hotpService;
        }

        /// <inheritdoc />
        public ValidatePassPhraseStatus HasValidPassPhrase(EnrollmentPackage? package)
        {
            // Undecodable, which includes a null package and an unknown KeyAlgoType, becomes
            // InvalidQr. A missing passphrase and a wrong one both give Invalid.
            switch (ReadPrimes(package, out _))
            {
                case KeyResult.Valid:
                    return ValidatePassPhraseStatus.Valid;
                case KeyResult.PassPhraseMissing:
                case KeyResult.WrongPassPhrase:
                    return ValidatePassPhraseStatus.Invalid;
                case KeyResult.Tampered:
                    return ValidatePassPhraseStatus.InvalidOrTampered;
                default:
                    return ValidatePassPhraseStatus.InvalidQr;
            }
        }

        /// <inheritdoc />
        public UnEncryptedEnrollmentStatus ValidateUnEncryptedEnrollmentPackage(EnrollmentPackage? package)
        {
            if (package is null)
            {
                return UnEncryptedEnrollmentStatus.Error;
            }

            // A package flagged as needing a passphrase is refused before its key is read,
            // whatever its KeyAlgoType.
            if (package.IsPassPhraseRequired)
            {
                return UnEncryptedEnrollmentStatus.InvalidEncryption;
            }

            switch (ReadPrimes(package, out _))
            {
                case KeyResult.Valid:
                    return UnEncryptedEnrollmentStatus.Valid;
                case KeyResult.Tampered:
                    return UnEncryptedEnrollmentStatus.QRCodeTampered;
                // Besides Undecodable, this also covers a missing or wrong passphrase, when
                // KeyAlgoType is an encrypted kind but the flag is false.
                default:
                    return UnEncryptedEnrollmentStatus.InvalidQRCode;
            }
        }

        /// <summary>
        /// The PIN is the HOTP of SHA-256(P‖Q) with DPin digits, zero-padded; Valid on success.
        /// </summary>
        public (string Pin, PinDecodeStatus Status) GetEnrollmentPin(EnrollmentPackage? package)
        {
            if (package is null)
            {
                return (string.Empty, PinDecodeStatus.NoMatchingKey);
            }

            // DPin must parse as an integer within Package's bounds. A value such as "six" or an
            // empty one fails here, before any key work is done.
            if (!int.TryParse(package.DPin, out int digits) || digits < Package.DPinMinRange || digits > Package.DPinMaxRange)
            {
                return (string.Empty, PinDecodeStatus.InvalidPinLength);
            }

            KeyResult result = ReadPrimes(package, out byte[] primes);
            if (result != KeyResult.Valid)
            {
                // A tamper failure is reported as ChecksumMissmatch here, but as QRCodeTampered by
                // GetUnlockPin.
                return (string.Empty, ToPinDecodeStatus(result, PinDecodeStatus.ChecksumMissmatch));
            }

            // With 4 digits and an 8-digit HOTP of 01234567, the code is 1234567 % 10000 = 4567.
            // With 00000042 the code is 42, which is padded back to "0042".
            int pin = hotpService.GenerateHOTP(SHA256.HashData(primes), digits);
            return (pin.ToString().PadLeft(digits, '0'), PinDecodeStatus.Valid);
        }

        /// <summary>
        /// Decrypts the challenge's ePIN with the enrolled key of the same KeyId; Success on
        /// success.
        /// </summary>
        public (string Pin, PinDecodeStatus Status) GetUnlockPin(BaseChallengeResponsePackage? challengeResponsePackage, EnrollmentPackage? enrollmentPackage)
        {
            if (challengeResponsePackage is null)
            {
                return (string.Empty, PinDecodeStatus.InvalidVersionOrPayload);
            }

            // KeyIds are compared ordinally, so case matters, and the comparison happens before
            // any key is read.
            if (enrollmentPackage is null || !string.Equals(challengeResponsePackage.KeyId, enrollmentPackage.KeyId, StringComparison.Ordinal))
            {
                return (string.Empty, PinDecodeStatus.NoMatchingKey);
            }

            KeyResult result = ReadPrimes(enrollmentPackage, out byte[] primes);
            if (result != KeyResult.Valid)
            {
                return (string.Empty, ToPinDecodeStatus(result, PinDecodeStatus.QRCodeTampered));
            }

            try
            {
                using RSA rsa = CreateRsa(primes);
                // The plaintext is read as ASCII, so any byte above 127 becomes '?'.
                byte[] pin = rsa.Decrypt(Convert.FromBase64String(challengeResponsePackage.EPin), RSAEncryptionPadding.OaepSHA256);
                return (Encoding.ASCII.GetString(pin), PinDecodeStatus.Success);
            }
            catch (Exception)
            {
                // Not Base64, or encrypted for another key.
                return (string.Empty, PinDecodeStatus.InvalidVersionOrPayload);
            }
        }

        /// <summary>
        /// The tampered argument lets each caller pick its own status for Tampered. Undecodable
        /// falls through to InvalidQr.
        /// </summary>
        private static PinDecodeStatus ToPinDecodeStatus(KeyResult result, PinDecodeStatus tampered)
        {
            switch (result)
            {
                case KeyResult.PassPhraseMissing:
                    return PinDecodeStatus.PassPhraseRequired;
                case KeyResult.WrongPassPhrase:
                    return PinDecodeStatus.InvalidPassPhrase;
                case KeyResult.Tampered:
                    return tampered;
                default:
                    return PinDecodeStatus.InvalidQr;
            }
        }

        /// <summary>
        /// Gives P‖Q when the key reads and its modulus hashes to the package's KeyId.
        /// </summary>
        private static KeyResult ReadPrimes(EnrollmentPackage? package, out byte[] primes)
        {
            // Callers use primes only when the result is Valid. On failure it may be null or may
            // hold unchecked bytes.
            primes = null;
            byte[] data;
            try
            {
                // A null package or a null PvtKey decodes to an empty array, which later fails as
                // Undecodable.
                data = Convert.FromBase64String(package?.PvtKey ?? string.Empty);
            }
            catch (FormatException)
            {
                return KeyResult.Undecodable;
            }

            switch (package?.KeyAlgoType)
            {
                case KeyAlgoType.UnencryptedPrimes:
                case KeyAlgoType.PrimesWithHighIteration:
                    primes = data;
                    break;
                case KeyAlgoType.PrimesWithTamperProof:
                case KeyAlgoType.PrimesWithTamperProofAndHighIteration:
                    // The tamper-proof layout is P‖Q followed by SHA-256(P‖Q), which is exactly
                    // 128 + 128 + 32 = 288 bytes.
                    if (data.Length != 2 * PrimeLength + HashLength)
                    {
                        return KeyResult.Undecodable;
                    }

                    primes = data[..(2 * PrimeLength)];
                    if (!SHA256.HashData(primes).AsSpan().SequenceEqual(data.AsSpan(2 * PrimeLength)))
                    {
                        return KeyResult.Tampered;
                    }
                    break;
                case KeyAlgoType.EncryptedPrimes:
                case KeyAlgoType.EncryptedPrimesWithTamperProof:
                case KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration:
                    // This is checked before any PBKDF2 work, so a package without a passphrase
                    // reports PassPhraseMissing rather than WrongPassPhrase.
                    if (string.IsNullOrEmpty(package.Passphrase))
                    {
                        return KeyResult.PassPhraseMissing;
                    }

                    KeyResult decrypted = Decrypt(data, package.Passphrase, package.KeyAlgoType, out primes);
                    if (decrypted != KeyResult.Valid)
                    {
                        return decrypted;
                    }
                    break;
                default:
                    return KeyResult.Undecodable;
            }

            // For the plain kinds this is the only size check on the decoded bytes.
            if (primes.Length != 2 * PrimeLength)
            {
                return KeyResult.Undecodable;
            }

            // Both halves are read as unsigned big-endian numbers. The product is written as
            // exactly 256 bytes before hashing, so the KeyId depends only on the modulus value.
            BigInteger modulus = ToInteger(primes.AsSpan(0, PrimeLength)) * ToInteger(primes.AsSpan(PrimeLength));
            string keyId = Convert.ToBase64String(SHA256.HashData(ToBytes(modulus, ModulusLength)));
            // A mismatch counts as Tampered even for plain packages, whose primes have no other
            // check.
            return string.Equals(keyId, package.KeyId, StringComparison.Ordinal) ? KeyResult.Valid : KeyResult.Tampered;
        }

        /// <summary>
        /// data is salt‖iv‖AES-256-CBC(P‖Q), followed by an HMAC-SHA256 of all that for the
        /// tamper-proof kinds; both keys come from PBKDF2-HMAC-SHA256 of the passphrase.
        /// </summary>
        private static KeyResult Decrypt(byte[] data, string passphrase, KeyAlgoType keyAlgoType, out byte[] primes)
        {
            primes = null;
            // Only plain EncryptedPrimes lacks the trailing 32-byte HMAC.
            int macLength = keyAlgoType == KeyAlgoType.EncryptedPrimes ? 0 : HashLength;
            int bodyLength = data.Length - macLength;
            // At least one ciphertext byte must follow the salt and IV. For example, a 64-byte
            // tamper-proof blob leaves a body of 32 bytes and is Undecodable.
            if (bodyLength <= SaltLength + IvLength)
            {
                return KeyResult.Undecodable;
            }

            int iterations = keyAlgoType == KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration ? HighIterations : Iterations;
            // One PBKDF2 call yields 64 bytes: the first 32 are the AES key and the last 32 are
            // the HMAC key. The salt is the first 16 bytes of data.
            byte[] keys = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passphrase), data.AsSpan(0, SaltLength), iterations, HashAlgorithmName.SHA256, 2 * HashLength);
            // The MAC covers the salt, IV and ciphertext and is compared in fixed time. A mismatch
            // from any cause reports WrongPassPhrase.
            if (macLength > 0 && !CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(keys.AsSpan(HashLength), data.AsSpan(0, bodyLength)), data.AsSpan(bodyLength)))
            {
                return KeyResult.WrongPassPhrase;
            }

            try
            {
                using Aes aes = Aes.Create();
                aes.Key = keys[..HashLength];
                // A padding error throws and is reported as a wrong passphrase, and so is output
                // that unpads to something other than 256 bytes.
                primes = aes.DecryptCbc(data.AsSpan(SaltLength + IvLength, bodyLength - SaltLength - IvLength), data.AsSpan(SaltLength, IvLength));
            }
            catch (CryptographicException)
            {
                return KeyResult.WrongPassPhrase;
            }

            return primes.Length == 2 * PrimeLength ? KeyResult.Valid : KeyResult.WrongPassPhrase;
        }

        /// <summary>
        /// Rebuilds the private key from P, Q and e = 65537.
        /// </summary>
        private static RSA CreateRsa(byte[] primes)
        {
            BigInteger p = ToInteger(primes.AsSpan(0, PrimeLength));
            BigInteger q = ToInteger(primes.AsSpan(PrimeLength));
            // D is the inverse of e modulo (p−1)(q−1). DP, DQ and InverseQ are the CRT values that
            // RSAParameters carries.
            BigInteger d = ModInverse(PublicExponent, (p - 1) * (q - 1));
            // Each field gets a fixed width: Modulus and D take 256 bytes, and P, Q and the CRT
            // values take 128 bytes each.
            return RSA.Create(new RSAParameters
            {
                Modulus = ToBytes(p * q, ModulusLength),
                Exponent = PublicExponent.ToByteArray(isUnsigned: true, isBigEndian: true),
                D = ToBytes(d, ModulusLength),
                P = ToBytes(p, PrimeLength),
                Q = ToBytes(q, PrimeLength),
                DP = ToBytes(d % (p - 1), PrimeLength),
                DQ = ToBytes(d % (q - 1), PrimeLength),
                InverseQ = ToBytes(ModInverse(q, p), PrimeLength),
            });
        }

        private static BigInteger ModInverse(BigInteger value, BigInteger modulus)
        {
            // This is extended Euclid tracking only the coefficient of value. For ModInverse(3,
            // 7), (r, newR) goes (7,3) → (3,1) → (1,0) and t ends at −2, which becomes 5, and 3×5
            // = 15 ≡ 1 mod 7.
            BigInteger t = 0, newT = 1, r = modulus, newR = value % modulus;
            while (newR != 0)
            {
                BigInteger quotient = r / newR;
                (t, newT) = (newT, t - quotient * newT);
                (r, newR) = (newR, r - quotient * newR);
            }

            // A negative t is less than modulus in size, so one addition brings it into range.
            return t < 0 ? t + modulus : t;
        }

        /// <summary>
        /// The bytes are read as unsigned big-endian, so a leading byte of 0x80 or more is not
        /// taken as a sign.
        /// </summary>
        private static BigInteger ToInteger(ReadOnlySpan<byte> bytes) => new BigInteger(bytes, isUnsigned: true, isBigEndian: true);

        private static byte[] ToBytes(BigInteger value, int length)
        {
            byte[] bytes = new byte[length];
            // The value is written into the tail of the buffer, so a shorter value is left-padded
            // with zeros. For example, a 127-byte prime fills the last 127 of 128 bytes.
            value.TryWriteBytes(bytes.AsSpan(length - value.GetByteCount(isUnsigned: true)), out _, isUnsigned: true, isBigEndian: true);
            return bytes;
        }
    }
}
