using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.SureAdmin.Core;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace IXVEVO.Tests;

/// <summary>
/// The phone app's jobs, started as MauiProgram joins it in the stand-in phone.
/// </summary>
public class AppTests
{
    private static readonly TestKey Key = new();
    private static readonly TestKey PassKey = new();

    private static IKeyStoreService KeyStore(PhoneSession session) => session.Phone.App.Services.GetRequiredService<IKeyStoreService>();

    private static PhoneSession Enrolled(string? dataFolder = null)
    {
        var session = new PhoneSession(dataFolder);
        session.Tap("Scan QR code");
        session.Show("camera", Key.Enrollment());
        Assert.Equal("Key Details", session.Title);
        return session;
    }

    [Fact]
    public void Start_OpensMainPageWithItsThreeActions()
    {
        var session = new PhoneSession();
        Assert.Equal("IXVEVO BEAM", session.Title);
        Assert.Contains("[Scan QR code]", session.Screen);
        Assert.Contains("[Manage keys]", session.Screen);
        Assert.Contains("[About]", session.Screen);
    }

    [Fact]
    public void About_ShowsTitleVersionAndDescription()
    {
        var session = new PhoneSession();
        session.Tap("About");
        Assert.Equal("About", session.Title);
        Assert.Contains("IXVEVO BEAM\nVersion 1.0.0\nIXVEVO BEAM enrolls", session.Screen);
        session.Run("back");
        Assert.Equal("IXVEVO BEAM", session.Title);
    }

    /// <summary>
    /// The app's log at its default level (Information), one rendered message a line.
    /// </summary>
    private sealed class LogLines : List<string>, Serilog.Core.ILogEventSink
    {
        public void Emit(Serilog.Events.LogEvent logEvent) => Add(logEvent.RenderMessage());
    }

    [Fact]
    public void ScanWithCamera_RoutesEachKindOfCode()
    {
        var log = new LogLines();
        Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.Sink(log).CreateLogger();
        var session = new PhoneSession();
        session.Tap("Scan QR code");
        Assert.Contains("Point the camera at the QR code.", session.Screen);

        session.Show("camera", new TestKey().Enrollment(type: "1"));
        Assert.Contains("[alert] Invalid QR image", session.TakeOutput());
        session.Show("camera", "no package");
        Assert.Contains("[alert] Invalid QR code: The QR image could not be used. Error code: 771", session.TakeOutput());

        session.Show("camera", Key.Challenge());
        Assert.Contains("[alert] No matching key", session.TakeOutput());

        session.Show("camera", PassKey.Enrollment(KeyAlgoType.EncryptedPrimes, "secret"));
        Assert.Equal("Enrollment", session.Title);
        Assert.DoesNotContain(log, line => line.Contains("PvtKey"));
        session.AnswerLines.Enqueue("OK");
        session.Tap("Cancel");
        session.Tap("Scan QR code");
        session.Tap("Cancel");
        Assert.Equal("IXVEVO BEAM", session.Title);
    }

    [Fact]
    public void OpenQrImage_RoutesEnrollmentAndChallengeCodes()
    {
        var session = new PhoneSession();
        session.Show("share", PassKey.Enrollment(fields: ("dPIN", "3")));
        Assert.Contains("[alert] Invalid QR code: The QR code is not valid. Error code: 770", session.TakeOutput());
        Assert.Equal("Scan QR code", session.Title);
        session.Show("share", PassKey.Enrollment(KeyAlgoType.EncryptedPrimes, "secret"));
        Assert.Equal("Enrollment", session.Title);

        session = Enrolled();
        session.Show("share", Key.Challenge("40731"));
        Assert.Equal("Unlock PIN", session.Title);
        Assert.Contains("40731", session.Screen);

        string blank = Path.Combine(session.DataFolder, "blank.png");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "blank.png"), blank);
        session.Run($"share {blank}");
        Assert.Contains("[alert] Invalid QR image: The QR image could not be used. Error code: 768", session.TakeOutput());
    }

    [Fact]
    public void EnrollPlainKey_SavesOnceAndRefusesTamperedPackages()
    {
        var session = Enrolled();
        Assert.Contains("[toast] Key saved", session.TakeOutput());
        Assert.Equal("Laptop key", KeyStore(session).Get(Key.KeyId).KeyName);

        session.Show("share", Key.Enrollment());
        Assert.Contains("[alert] Key already exists", session.TakeOutput());

        var other = new TestKey();
        session.Show("camera", other.Enrollment(KeyAlgoType.PrimesWithTamperProof, fields: ("KeyId", PassKey.KeyId)));
        Assert.Contains("[alert] Invalid QR code: The QR code is not valid.", session.TakeOutput());
        Assert.Equal("Scan QR code", session.Title);
        Assert.Null(KeyStore(session).Get(PassKey.KeyId));
    }

    [Fact]
    public void EnrollPassphraseKey_RetriesThenSaves()
    {
        var session = new PhoneSession();
        session.Tap("Scan QR code");
        session.Show("camera", PassKey.Enrollment(KeyAlgoType.EncryptedPrimesWithTamperProof, "secret"));
        Assert.Contains("[2] [Continue] (disabled)", session.Screen);
        session.Run("type 1 wrong");
        session.Tap("Continue");
        Assert.Contains("[alert] Invalid passphrase: The passphrase is not correct.", session.TakeOutput());
        session.Run("type 1  secret ");
        session.Tap("Continue");
        Assert.Equal("Key Details", session.Title);
        Assert.Equal("secret", KeyStore(session).Get(PassKey.KeyId).Passphrase);
    }

    [Fact]
    public void EnrollPassphraseKey_WarnsNearTheLimitAndLeavesAtIt()
    {
        var session = new PhoneSession();
        session.Tap("Scan QR code");
        session.Show("camera", PassKey.Enrollment(KeyAlgoType.EncryptedPrimes, "secret"));
        for (int attempt = 1; attempt < IXVEVO.Phone.BEAM.AppConstants.MaxPassPhraseRetryCount; attempt++)
        {
            session.Run("type 1 wrong" + attempt);
            session.Tap("Continue");
        }

        string output = session.TakeOutput();
        Assert.DoesNotContain("[toast] Wrong passphrase. 3 attempts left.", output);
        Assert.Contains("[toast] Wrong passphrase. 2 attempts left.", output);
        Assert.Contains("[toast] Wrong passphrase. 1 attempts left.", output);
        Assert.Equal("Enrollment", session.Title);

        session.Run("type 1 wrong");
        session.Tap("Continue");
        Assert.Contains("[alert] Invalid passphrase: Too many wrong passphrases.", session.TakeOutput());
        Assert.NotEqual("Enrollment", session.Title);
    }

    [Fact]
    public void UnlockWithStoredKey_ShowsPinAndMarksAccess()
    {
        var session = Enrolled();
        session.Show("share", Key.Challenge("13579"));
        Assert.Contains("Unlock PIN\n13579", session.Screen);
        Assert.NotNull(KeyStore(session).Get(Key.KeyId).LastAccessed);

        session.Show("share", PassKey.Challenge());
        Assert.Contains("[alert] No matching key", session.TakeOutput());
        Assert.NotEqual("Unlock PIN", session.Title);
    }

    [Fact]
    public void UnlockWithPassphraseKey_UsesTheStoredPassphrase()
    {
        var session = new PhoneSession();
        session.Show("share", PassKey.Enrollment(KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration, "secret"));
        session.Run("type 1 secret");
        session.Tap("Continue");
        session.Show("share", PassKey.Challenge("8642"));
        Assert.Contains("Unlock PIN\n8642", session.Screen);
    }

    [Fact]
    public void ManageKeys_ListsNewestAccessFirstAndOpensDetails()
    {
        var session = new PhoneSession();
        session.Tap("Manage keys");
        Assert.Contains("No keys stored yet.", session.Screen);

        session = Enrolled();
        session.Show("share", PassKey.Enrollment(fields: ("KeyName", "Second key")));
        session.Show("share", Key.Challenge());
        session.Run("back");
        session.Tap("Manage keys");
        Assert.Contains("[1] Laptop key\n[2] Second key", session.Screen);
        session.Tap("Second key");
        Assert.Equal("Key Details", session.Title);
        Assert.Contains("Key name\nSecond key", session.Screen);
    }

    [Fact]
    public void KeyDetails_ShowsTheKeyAndDeletesOnlyWhenConfirmed()
    {
        var session = Enrolled();
        Assert.Contains($"Import channel\nEmail\nImport date\n", session.Screen);
        Assert.Contains($"Key ID\n{Key.KeyId}\nExpiration\nNever\nLast accessed\nNever\nAzure AD revocation\nDisabled", session.Screen);

        session.AnswerLines.Enqueue("Cancel");
        session.Tap("Delete");
        Assert.NotNull(KeyStore(session).Get(Key.KeyId));

        session.AnswerLines.Enqueue("OK");
        session.Tap("Delete");
        Assert.Contains("[toast] Key deleted", session.TakeOutput());
        Assert.Equal("Manage Keys", session.Title);
        Assert.Null(KeyStore(session).Get(Key.KeyId));
    }

    [Fact]
    public void RenameKey_SavesTrimmedNameAndRefusesDuplicates()
    {
        var session = Enrolled();
        session.Show("share", PassKey.Enrollment(fields: ("KeyName", "Taken")));
        session.Tap("Edit");
        Assert.Equal("Edit Key", session.Title);
        session.Run("type 1 Taken");
        Assert.Contains("[2] [Save] (disabled)", session.Screen);

        session.Run("type 1 Laptop key");
        session.Tap("Save");
        Assert.Contains("Another key already has this name.", session.Screen);

        session.Run("type 1   Work laptop  ");
        session.Tap("Save");
        Assert.Equal("Key Details", session.Title);
        Assert.Contains("[toast] Key updated", session.TakeOutput());
        Assert.Equal("Work laptop", KeyStore(session).Get(PassKey.KeyId).KeyName);

        session.Tap("Edit");
        session.Tap("Cancel");
        Assert.Contains("Key name\nWork laptop", session.Screen);
    }

    [Fact]
    public void Keys_SurviveRestartAndMoveOutOfPreferences()
    {
        var session = Enrolled();
        session = new PhoneSession(session.DataFolder);
        Assert.NotNull(KeyStore(session).Get(Key.KeyId));

        var legacy = new PhoneSession();
        string stored = "{\"$type\":\"Dictionary\",\"" + PassKey.KeyId + "\":" + PassKey.Enrollment(fields: ("KeyName", "Old key")) + "}";
        Preferences.Default.Set("EnrollmentPackages", stored);
        legacy.Tap("Manage keys");
        Assert.Contains("[1] Old key", legacy.Screen);
        Assert.False(Preferences.Default.ContainsKey("EnrollmentPackages"));
    }
}
