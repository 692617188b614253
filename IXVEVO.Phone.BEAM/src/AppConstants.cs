namespace IXVEVO.Phone.BEAM;

/// <summary>
/// Fixed values the view models share.
/// </summary>
public static class AppConstants
{
    /// <summary>
    /// Wrong passphrases or e-mail domains allowed before the user is sent back.
    /// </summary>
    public const int MaxPassPhraseRetryCount = 5;

    /// <summary>
    /// The directory permissions for reading the user and the groups the user belongs to.
    /// </summary>
    public static readonly string[] AzureDirectoryReadScopes = { "User.Read", "GroupMember.Read.All" };

    /// <summary>
    /// Opens the key details in place of the enrollment page and the QR code page before it.
    /// </summary>
    public const string KeyDetailsPageSkipPreviousPageNavigation = "../../KeyDetailsPage";

    /// <summary>
    /// Opens the challenge page again in place of the enrollment page and the challenge page
    /// that opened it.
    /// </summary>
    public const string ChallengeResponsePageSkipPreviousPageNavigation = "../../ChallengeResponsePage";
}
