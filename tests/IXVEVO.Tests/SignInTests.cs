/*
 * Drives the app through PhoneSession to check enrollment and unlocking of keys whose packages
 * carry a directory group, and unlocking whose PIN comes through a key server named in the
 * challenge. Each test sets SIGNIN_USER before building a session, shares QR packages made by
 * TestKey, types into field 1 and taps buttons. It then checks the page title, the screen and the
 * output since the last TakeOutput. The key-server tests rewrite the file named by KMS_KEYS before
 * each session.
 */
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.SureAdmin.Core;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.Tests;

/// <summary>
/// Directory-gated keys and the key server, against the stand-in server that stubs/with-server.sh
/// starts; SIGNIN_USER is the user who signs in at the browser.
/// </summary>
public class SignInTests
{
    /// <summary>
    /// Both keys are shared by every test. Each PhoneSession gets its own temporary data folder
    /// unless one is passed in, so enrolling GatedKey again in a later test starts from an empty
    /// folder.
    /// </summary>
    private static readonly TestKey GatedKey = new();
    private static readonly TestKey ServerKey = new();
    private const string Group = "admins@contoso.com";

    private static string ErrorNumber(ErrorCode code) => $"Error code: {(int)code}";

    /// <summary>
    /// SIGNIN_USER is set before the session exists. The shared package must lead to an email
    /// prompt, and then the typed email is submitted. The session is returned on whatever page
    /// follows, and callers check that page.
    /// </summary>
    private static PhoneSession EnrollGated(string email, string user)
    {
        Environment.SetEnvironmentVariable("SIGNIN_USER", user);
        var session = new PhoneSession();
        session.Show("share", GatedKey.Enrollment(fields: ("AADRevocation", Group)));
        Assert.Contains("Email address", session.Screen);
        session.Run($"type 1 {email}");
        session.Tap("Continue");
        return session;
    }

    [Fact]
    public void EnrollGatedKey_SignsInAUserOfTheGroup()
    {
        var session = EnrollGated("alice@contoso.com", "alice@contoso.com");
        Assert.Equal("Key Details", session.Title);
        Assert.Contains("Azure AD revocation\nEnabled", session.Screen);
    }

    [Fact]
    public void EnrollGatedKey_RefusesOtherUsersGroupsAndDomains()
    {
        var session = EnrollGated("alice@contoso.com", "bob@contoso.com");
        Assert.Contains($"[alert] Authentication failed: Authentication failed. {ErrorNumber(ErrorCode.ERROR_IN_MATCHING_USER)}", session.TakeOutput());

        // Here the typed and signed-in users are the same, so the failure moves past user matching
        // to the group check. The page stays on Enrollment, which lets the next email be typed on
        // the same session.
        session = EnrollGated("bob@contoso.com", "bob@contoso.com");
        Assert.Contains(ErrorNumber(ErrorCode.ERROR_IN_GETTING_AAD_GROUPS), session.TakeOutput());
        Assert.Equal("Enrollment", session.Title);

        session.Run("type 1 alice@fabrikam.com");
        // Each tap is one attempt. After MaxPassPhraseRetryCount taps, the output holds the
        // per-attempt domain toast, including the one reporting one attempt left, and the final
        // refusal, and the app has left Enrollment.
        for (int attempt = 1; attempt <= IXVEVO.Phone.BEAM.AppConstants.MaxPassPhraseRetryCount; attempt++)
        {
            session.Tap("Continue");
        }

        string output = session.TakeOutput();
        Assert.Contains(ErrorNumber(ErrorCode.NO_MATCH_USER_ENROLLED), output);
        Assert.Contains("[toast] The e-mail domain does not match. 1 attempts left.", output);
        Assert.Contains("Authentication failed too many times.", output);
        Assert.NotEqual("Enrollment", session.Title);
    }

    [Fact]
    public void UnlockGatedKey_ShowsPinOnlyAfterAuthenticate()
    {
        var session = EnrollGated("alice@contoso.com", "alice@contoso.com");
        // The challenge carries 55555 encrypted for GatedKey. That PIN must stay off the screen
        // until the enrolled email authenticates.
        session.Show("share", GatedKey.Challenge("55555"));
        Assert.DoesNotContain("55555", session.Screen);
        session.Run("type 1 alice@contoso.com");
        session.Tap("Authenticate");
        Assert.Contains("Unlock PIN\n55555", session.Screen);
    }

    [Fact]
    public void UnlockGatedKey_UserOutsideTheGroupLosesTheKey()
    {
        var session = EnrollGated("alice@contoso.com", "alice@contoso.com");
        // The signed-in user is switched after enrollment, on the same session. The key's removal
        // is checked by looking up its KeyId in the app's key store.
        Environment.SetEnvironmentVariable("SIGNIN_USER", "bob@contoso.com");
        session.Show("share", GatedKey.Challenge());
        session.Run("type 1 bob@contoso.com");
        session.Tap("Authenticate");
        string output = session.TakeOutput();
        Assert.Contains(ErrorNumber(ErrorCode.UnauthorizedWithAAD), output);
        Assert.Contains("[toast] You are no longer authorized for this key.", output);
        Assert.Null(session.Phone.App.Services.GetRequiredService<IKeyStoreService>().Get(GatedKey.KeyId));
    }

    [Fact]
    public void GatedKey_DirectoryUnreachableShowsAnAlert()
    {
        var session = EnrollGated("alice@contoso.com", "alice@contoso.com");
        // The directory endpoint is pointed at local port 1 only while the new session is built,
        // since PhoneSession reads settings from the environment in its constructor. Restoring it
        // at once keeps later tests, which run one at a time, on the original endpoint. Reusing
        // DataFolder starts from the first session's saved data.
        string graph = Environment.GetEnvironmentVariable("BEAM_Graph__EndPoint")!;
        Environment.SetEnvironmentVariable("BEAM_Graph__EndPoint", "https://localhost:1/v1.0");
        session = new PhoneSession(session.DataFolder);
        Environment.SetEnvironmentVariable("BEAM_Graph__EndPoint", graph);

        session.Show("share", GatedKey.Challenge());
        session.Run("type 1 alice@contoso.com");
        session.Tap("Authenticate");
        Assert.Contains($"[alert] Authentication failed: Authentication failed. {ErrorNumber(ErrorCode.AzureADUnknownError)}", session.TakeOutput());

        session.Show("share", new TestKey().Enrollment(fields: ("AADRevocation", Group)));
        session.Run("type 1 alice@contoso.com");
        session.Tap("Continue");
        Assert.Contains($"[alert] Authentication failed: Authentication failed. {ErrorNumber(ErrorCode.AzureADUnknownError)}", session.TakeOutput());
        Assert.Equal("Enrollment", session.Title);
    }

    /// <summary>
    /// Shares a challenge whose key enrollment data names the stand-in key server, which holds
    /// the given package of ServerKey (or none).
    /// </summary>
    private static string UnlockThroughServer(string? serverPackage, bool online = true)
    {
        // Any entry for ServerKey is removed first, and ToList copies the matches so removal
        // doesn't change the sequence being iterated. Then the given package is added, so the file
        // holds zero or one package for the key.
        string keysFile = Environment.GetEnvironmentVariable("KMS_KEYS")!;
        var keys = JArray.Parse(File.ReadAllText(keysFile));
        keys.Where(k => (string?)k["KeyId"] == ServerKey.KeyId).ToList().ForEach(k => k.Remove());
        if (serverPackage is not null)
        {
            keys.Add(JObject.Parse(serverPackage));
        }

        File.WriteAllText(keysFile, keys.ToString());
        Environment.SetEnvironmentVariable("SIGNIN_USER", "alice@contoso.com");
        var session = new PhoneSession();
        session.Run(online ? "online" : "offline");
        string kmsData = TestKey.EnrollmentDataV2(Group, Environment.GetEnvironmentVariable("KMS_URL"), "api://kms/.default");
        session.Show("share", ServerKey.Challenge("777111", ("KeyEnrollmentData", kmsData)));
        // The screen and the output are joined so that callers can find a shown PIN or an alert
        // with one Contains.
        return session.Screen + session.TakeOutput();
    }

    [Fact]
    public void UnlockThroughKeyServer_ShowsTheServersPin()
    {
        Assert.Contains("Unlock PIN\n777111", UnlockThroughServer(ServerKey.Enrollment()));
    }

    [Fact]
    public void UnlockThroughKeyServer_ShowsTheAlertOfEachErrorGroup()
    {
        // The four cases are an encrypted package with no passphrase, the same package with a
        // wrong Passphrase field, no package on the server, and the phone offline.
        Assert.Contains($"[alert] Invalid QR image: The QR code is not valid. {ErrorNumber(ErrorCode.PassPhraseRequired)}",
            UnlockThroughServer(ServerKey.Enrollment(KeyAlgoType.EncryptedPrimes, "secret")));
        Assert.Contains($"[alert] Server error: The server refused the request. {ErrorNumber(ErrorCode.IncorrectPassPhrase)}",
            UnlockThroughServer(ServerKey.Enrollment(KeyAlgoType.EncryptedPrimes, "secret", fields: ("Passphrase", "wrong"))));
        Assert.Contains($"[alert] Error: Something went wrong. {ErrorNumber(ErrorCode.KmsKeyDoesNotExist)}", UnlockThroughServer(null));
        Assert.Contains("[alert] No network: No network access.", UnlockThroughServer(ServerKey.Enrollment(), online: false));
    }
}
