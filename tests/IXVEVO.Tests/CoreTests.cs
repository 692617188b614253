using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using IXVEVO.Phone.BEAM.Models;
using IXVEVO.Phone.BEAM.Services;
using IXVEVO.SureAdmin.Core;
using IXVEVO.SureAdmin.Core.Exceptions;
using IXVEVO.SureAdmin.Core.Models;
using IXVEVO.SureAdmin.Core.Services;
using Newtonsoft.Json;
using Xunit;

namespace IXVEVO.Tests;

/// <summary>
/// The core library's jobs: deserialize, PIN decoding, HOTP and the package rules.
/// </summary>
public class CoreTests
{
    private static readonly TestKey Key = new();
    private static readonly TestKey OtherKey = new();
    private readonly PhoneSerializerService serializer = new();
    private readonly PinDecoderService decoder = new(new HotpService());

    private T Read<T>(string text) where T : Package => Assert.IsType<T>(serializer.Deserialize(text));

    [Fact]
    public void Deserialize_GivesThePackageItsTypeNames()
    {
        CentralEnrollmentPackage central = Read<CentralEnrollmentPackage>(Key.Enrollment());
        Assert.Equal(Key.KeyId, central.KeyId);
        Assert.True(central.IsValid);
        Read<SelfEnrollmentPackage>(Key.Enrollment(type: "1"));
        Read<OneTimeUseEnrollmentPackage>(Key.Enrollment(type: "4"));
        Assert.True(Read<ChallengeResponsePackage>(Key.Challenge()).IsValid);

        Assert.Throws<BaseBeamException>(() => serializer.Deserialize(Key.Enrollment(type: "7")));
        Assert.ThrowsAny<JsonException>(() => serializer.Deserialize("no package"));
    }

    [Theory]
    [InlineData(KeyAlgoType.UnencryptedPrimes)]
    [InlineData(KeyAlgoType.PrimesWithHighIteration)]
    [InlineData(KeyAlgoType.PrimesWithTamperProof)]
    [InlineData(KeyAlgoType.PrimesWithTamperProofAndHighIteration)]
    [InlineData(KeyAlgoType.EncryptedPrimes)]
    [InlineData(KeyAlgoType.EncryptedPrimesWithTamperProof)]
    [InlineData(KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration)]
    public void DecodePins_EveryKeyAlgoKind(KeyAlgoType algo)
    {
        var enrollment = Read<CentralEnrollmentPackage>(Key.Enrollment(algo, "pass phrase"));
        var challenge = Read<ChallengeResponsePackage>(Key.Challenge("40731"));
        if (enrollment.IsPassPhraseRequired)
        {
            Assert.Equal(UnEncryptedEnrollmentStatus.InvalidEncryption, decoder.ValidateUnEncryptedEnrollmentPackage(enrollment));
            Assert.Equal(PinDecodeStatus.PassPhraseRequired, decoder.GetUnlockPin(challenge, enrollment).Status);
            enrollment.Passphrase = "pass phrase";
        }
        else
        {
            Assert.Equal(UnEncryptedEnrollmentStatus.Valid, decoder.ValidateUnEncryptedEnrollmentPackage(enrollment));
        }

        Assert.Equal(ValidatePassPhraseStatus.Valid, decoder.HasValidPassPhrase(enrollment));
        Assert.Equal(("40731", PinDecodeStatus.Success), decoder.GetUnlockPin(challenge, enrollment));
        var (pin, status) = decoder.GetEnrollmentPin(enrollment);
        Assert.Equal(PinDecodeStatus.Valid, status);
        Assert.Equal(new HotpService().GenerateHOTP(System.Security.Cryptography.SHA256.HashData(Key.Primes), 6).ToString("D6"), pin);
    }

    [Fact]
    public void DecodePins_WrongOrMissingPassphrase()
    {
        foreach (KeyAlgoType algo in new[] { KeyAlgoType.EncryptedPrimes, KeyAlgoType.EncryptedPrimesWithTamperProof })
        {
            var enrollment = Read<CentralEnrollmentPackage>(Key.Enrollment(algo, "right"));
            Assert.Equal(ValidatePassPhraseStatus.Invalid, decoder.HasValidPassPhrase(enrollment));
            enrollment.Passphrase = "wrong";
            Assert.Equal(ValidatePassPhraseStatus.Invalid, decoder.HasValidPassPhrase(enrollment));
            Assert.Equal(PinDecodeStatus.InvalidPassPhrase, decoder.GetUnlockPin(Read<ChallengeResponsePackage>(Key.Challenge()), enrollment).Status);
        }
    }

    [Fact]
    public void DecodePins_TamperedChecksumHmacAndKeyId()
    {
        var checksum = Read<CentralEnrollmentPackage>(Key.Enrollment(KeyAlgoType.PrimesWithTamperProof));
        byte[] data = Convert.FromBase64String(checksum.PvtKey);
        data[^1] ^= 1;
        checksum.PvtKey = Convert.ToBase64String(data);
        Assert.Equal(UnEncryptedEnrollmentStatus.QRCodeTampered, decoder.ValidateUnEncryptedEnrollmentPackage(checksum));
        Assert.Equal(ValidatePassPhraseStatus.InvalidOrTampered, decoder.HasValidPassPhrase(checksum));
        Assert.Equal(PinDecodeStatus.ChecksumMissmatch, decoder.GetEnrollmentPin(checksum).Status);
        Assert.Equal(PinDecodeStatus.QRCodeTampered, decoder.GetUnlockPin(Read<ChallengeResponsePackage>(Key.Challenge()), checksum).Status);

        var hmac = Read<CentralEnrollmentPackage>(Key.Enrollment(KeyAlgoType.EncryptedPrimesWithTamperProof, "right"));
        data = Convert.FromBase64String(hmac.PvtKey);
        data[40] ^= 1;
        hmac.PvtKey = Convert.ToBase64String(data);
        hmac.Passphrase = "right";
        Assert.Equal(ValidatePassPhraseStatus.Invalid, decoder.HasValidPassPhrase(hmac));

        var foreignKeyId = Read<CentralEnrollmentPackage>(Key.Enrollment(fields: ("KeyId", OtherKey.KeyId)));
        Assert.Equal(UnEncryptedEnrollmentStatus.QRCodeTampered, decoder.ValidateUnEncryptedEnrollmentPackage(foreignKeyId));
    }

    [Fact]
    public void DecodePins_ChallengeAndPackageMismatches()
    {
        var enrollment = Read<CentralEnrollmentPackage>(Key.Enrollment());
        var otherKeysChallenge = Read<ChallengeResponsePackage>(OtherKey.Challenge());
        Assert.Equal(PinDecodeStatus.NoMatchingKey, decoder.GetUnlockPin(otherKeysChallenge, enrollment).Status);
        Assert.Equal(PinDecodeStatus.NoMatchingKey, decoder.GetUnlockPin(otherKeysChallenge, null).Status);
        Assert.Equal(PinDecodeStatus.InvalidVersionOrPayload, decoder.GetUnlockPin(null, enrollment).Status);

        otherKeysChallenge.KeyId = Key.KeyId;
        Assert.Equal(PinDecodeStatus.InvalidVersionOrPayload, decoder.GetUnlockPin(otherKeysChallenge, enrollment).Status);

        enrollment.DPin = "9";
        Assert.Equal(PinDecodeStatus.InvalidPinLength, decoder.GetEnrollmentPin(enrollment).Status);
        Assert.Equal(PinDecodeStatus.NoMatchingKey, decoder.GetEnrollmentPin(null).Status);
        Assert.Equal(UnEncryptedEnrollmentStatus.Error, decoder.ValidateUnEncryptedEnrollmentPackage(null));
        Assert.Equal(ValidatePassPhraseStatus.InvalidQr, decoder.HasValidPassPhrase(null));

        enrollment.KeyAlgo = ((int)KeyAlgoType.DER).ToString();
        Assert.Equal(UnEncryptedEnrollmentStatus.InvalidQRCode, decoder.ValidateUnEncryptedEnrollmentPackage(enrollment));
    }

    [Fact]
    public void Hotp_Rfc4226VectorAndRandomKeys()
    {
        var hotp = new HotpService();
        byte[] secret = Encoding.ASCII.GetBytes("12345678901234567890");
        Assert.Equal(755224, hotp.GenerateHOTP(secret, 6));
        Assert.Equal(5224, hotp.GenerateHOTP(secret));
        Assert.Equal(32, hotp.GenerateRandomKey().Length);
        Assert.NotEqual(hotp.GenerateRandomKey(16), hotp.GenerateRandomKey(16));
    }

    [Fact]
    public void PackageRules_IsValidEdges()
    {
        Assert.True(Read<CentralEnrollmentPackage>(Key.Enrollment(fields: [("Ver", "255"), ("dPIN", "4")])).IsValid);
        Assert.False(Read<CentralEnrollmentPackage>(Key.Enrollment(fields: ("Ver", "256"))).IsValid);
        Assert.False(Read<CentralEnrollmentPackage>(Key.Enrollment(fields: ("dPIN", "3"))).IsValid);
        Assert.False(Read<CentralEnrollmentPackage>(Key.Enrollment(fields: ("KeyId", "short"))).IsValid);
        Assert.False(Read<CentralEnrollmentPackage>(Key.Enrollment(fields: ("CanExport", "2"))).IsValid);
        Assert.False(Read<CentralEnrollmentPackage>(Key.Enrollment(fields: ("PvtKey", "QUJD"))).IsValid);
        Assert.False(Read<CentralEnrollmentPackage>(Key.Enrollment(KeyAlgoType.DER)).IsValid);

        var self = new BaseSelfEnrollmentPackage();
        JsonConvert.PopulateObject(Key.Enrollment(type: "1"), self);
        Assert.True(self.IsValid);
        self.SerNum = new string('9', BaseSelfEnrollmentPackage.SerNumLength + 1);
        Assert.False(self.IsValid);

        Assert.False(Read<ChallengeResponsePackage>(Key.Challenge(fields: ("SerNum", ""))).IsValid);
        Assert.False(Read<ChallengeResponsePackage>(Key.Challenge(fields: ("ePIN", "QUJD"))).IsValid);
    }

    [Fact]
    public void PackageRules_KeyEnrollmentData()
    {
        var challenge = new ChallengeResponsePackage();
        challenge.KeyEnrollmentData = Convert.ToBase64String(Encoding.ASCII.GetBytes("1?x?Admins"));
        Assert.Equal(("1", "Admins", false), (challenge.Version, challenge.ADGroup, challenge.IsKeyStoredInKms));

        challenge.KeyEnrollmentData = TestKey.EnrollmentDataV2("admins@contoso.com", "https://kms.example/api", "api://kms/.default");
        Assert.Equal(("2", "admins@contoso.com", "https://kms.example/api", true), (challenge.Version, challenge.ADGroup, challenge.KmsApiUrl, challenge.IsKeyStoredInKms));
        Assert.Equal(new[] { "api://kms/.default" }, challenge.Scopes);

        challenge.KeyEnrollmentData = TestKey.EnrollmentDataV2("admins@contoso.com", null);
        Assert.Equal(("admins@contoso.com", null, false), (challenge.ADGroup, challenge.KmsApiUrl, challenge.IsKeyStoredInKms));
        Assert.True(Read<ChallengeResponsePackage>(Key.Challenge(fields: ("KeyEnrollmentData", challenge.KeyEnrollmentData))).IsValid);

        var reused = Read<ChallengeResponsePackage>(Key.Challenge(fields: ("KeyEnrollmentData", "not base64!")));
        Assert.False(reused.IsValid);
        reused.KeyEnrollmentData = challenge.KeyEnrollmentData;
        Assert.True(reused.IsValid);

        Assert.False(Read<ChallengeResponsePackage>(Key.Challenge(fields: ("KeyEnrollmentData", Convert.ToBase64String(Encoding.ASCII.GetBytes("x?Admins"))))).IsValid);
        Assert.False(Read<ChallengeResponsePackage>(Key.Challenge(fields: ("KeyEnrollmentData", Convert.ToBase64String(Encoding.ASCII.GetBytes("1?x"))))).IsValid);
    }

    [Fact]
    public void PackageRules_JsonNamesDefaultsAndTrimming()
    {
        var package = Read<CentralEnrollmentPackage>(Key.Enrollment(fields: [("KeyName", "  Laptop  "), ("AADRevocation", " admins@contoso.com "), ("dPIN", null), ("KeyBkupEn", null)]));
        Assert.Equal(("Laptop", "admins@contoso.com", "6", "0"), (package.KeyName, package.AADRevocation, package.DPin, package.KeyBkupEn));
        Assert.True(package.IsAzureAuthenticationRequired);
        Assert.Equal(KeyImportChannel.Email, package.KeyImportChannel);

        var json = Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.SerializeObject(package));
        Assert.Equal("6", (string?)json["dPIN"]);
        Assert.Null(json["KeyExpString"]);
        Assert.Null(json["IsKeyBackedUp"]);
    }

    [Fact]
    public void PackageRules_ChangeNotifications()
    {
        var package = new CentralEnrollmentPackage();
        var raised = new List<string?>();
        package.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        package.KeyAlgo = "3";
        package.KeyAlgo = "3";
        package.AADRevocation = "a@b.com";
        Assert.Equal(new[] { "KeyAlgoType", "IsPassPhraseRequired", "IsValid", "KeyAlgo", "IsAzureAuthenticationRequired", "AADRevocation" }, raised);
    }

    [Fact]
    public void Common_EmailChecks()
    {
        Assert.True(" user@contoso.com ".IsValidEmail(true));
        Assert.False(Common.IsValidEmail("user@", true));
        Assert.False(Common.IsValidEmail("User <user@contoso.com>", true));
        Assert.False(Common.IsValidEmail(null, true));
        Assert.True(Common.AreEmailDomainsEqual("user@Contoso.com", "admins@contoso.COM"));
        Assert.False(Common.AreEmailDomainsEqual("user@fabrikam.com", "admins@contoso.com"));
        Assert.False(Common.AreEmailDomainsEqual("user", "admins@contoso.com"));
    }

    [Fact]
    public void BaseBeamException_KeepsErrorCodeThroughGetObjectData()
    {
        var info = new SerializationInfo(typeof(InvalidPassPhraseException), new FormatterConverter());
        new InvalidPassPhraseException(ErrorCode.KmsKeyDoesNotExist).GetObjectData(info, default);
        var copy = (InvalidPassPhraseException)Activator.CreateInstance(typeof(InvalidPassPhraseException),
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { info, default(StreamingContext) }, null)!;
        Assert.Equal(ErrorCode.KmsKeyDoesNotExist, copy.ErrorCode);
        Assert.Equal("Error Code: 402", copy.ToString());
    }
}
