/*
 * Drives the enrollment page, which receives an enrollment package through Shell navigation and
 * stores its key on the device. OnNavigatedTo starts ProcessEnrollment. That method stops if the
 * key already exists and waits for user input when a passphrase or Azure sign-in is needed.
 * Otherwise it validates the unencrypted package, decodes a PIN for self-enrollment packages and
 * calls SaveKey. The ValidatePassPhrase command later runs the remaining checks in order
 * (duplicate key, passphrase, then Azure AD identity and group membership) and saves only if none
 * fails. Counters for wrong passphrases and wrong email domains are passed to CanRetryAgain, which
 * decides between offering another attempt and navigating back.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Networking;
using IXVEVO.Phone.BEAM.Helpers;
using IXVEVO.Phone.BEAM.Interfaces;
using AppStrings = IXVEVO.Phone.BEAM.Resources.AppStrings.Strings;
using IXVEVO.Phone.BEAM.Services;
using IXVEVO.SureAdmin.Core;
using IXVEVO.SureAdmin.Core.Exceptions;
using IXVEVO.SureAdmin.Core.Interfaces;
using IXVEVO.SureAdmin.Core.Models;
using Serilog;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Identity.Client;
using static IXVEVO.Phone.BEAM.Helpers.Utils;
using IXVEVO.Phone.BEAM.Models;

namespace IXVEVO.Phone.BEAM.ViewModels;

[QueryProperty(nameof(Package), nameof(EnrollmentPackage))]
[QueryProperty(nameof(NavigationCallBackAction), "ReturnDelegate")]
public partial class EnrollmentPageViewModel : NetworkViewModelBase
{
    /// <summary>
    /// The source generator turns this field into an EmailAddress property, which is only checked
    /// when the package requires Azure authentication.
    /// </summary>
    [ObservableProperty]
    string? emailAddress = null;

    [ObservableProperty]
    string? passPhrase = null;

    /// <summary>
    /// Setting Package also raises change notifications for the three derived flags below, so
    /// bindings to them refresh together; it is filled from the "EnrollmentPackage" navigation
    /// query parameter.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCentralEnrollmentPackage))]
    [NotifyPropertyChangedFor(nameof(IsAzureAuthenticationRequired))]
    [NotifyPropertyChangedFor(nameof(IsSelfEnrollmentPackage))]
    CentralEnrollmentPackage? package = null;

    [ObservableProperty]
    private bool isButtonEnabled;

    /// <summary>
    /// Status, Pin and PinText use hand-written setters that compare ordinally and raise
    /// PropertyChanged only when the text actually changes, so assigning the same string twice
    /// notifies once.
    /// </summary>
    string? status;
    public string? Status
    {
        get => status;
        set
        {
            if (string.Equals(status, value, StringComparison.Ordinal))
                return;

            status = value; 
            OnPropertyChanged();
        }
    }

    string? pin;
    public string? Pin
    {
        get => pin;
        set
        {
            if (string.Equals(pin, value, StringComparison.Ordinal))
                return;

            pin = value; 
            OnPropertyChanged();
        }
    }

    string? pinText;
    public string? PinText
    {
        get => pinText;
        set
        {
            if (string.Equals(pinText, value, StringComparison.Ordinal))
            {
                return;
            }   

            pinText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Wrong passphrase attempts since the last success: IsPassPhraseValid increments it on each
    /// rejected passphrase and resets it to zero on success, and ClearState also resets it.
    /// </summary>
    int passPhraseRetryCount = 0;
    public int PassPhraseRetryCount
    {
        get => passPhraseRetryCount;
        set
        {
            if (passPhraseRetryCount == value)
                return;

            passPhraseRetryCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Counts emails whose domain does not match the package's AADRevocation; it is reset to zero
    /// once a domain matches.
    /// </summary>
    int invalidDomainRetryCount = 0;
    public int InvalidDomainRetryCount
    {
        get => invalidDomainRetryCount;
        set
        {
            if (invalidDomainRetryCount == value)
                return;

            invalidDomainRetryCount = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True for any non-null package, including a SelfEnrollmentPackage, so this flag and
    /// IsSelfEnrollmentPackage can both be true.
    /// </summary>
    public bool IsCentralEnrollmentPackage => Package != null;

    public bool IsSelfEnrollmentPackage => Package is SelfEnrollmentPackage;

    /// <summary>
    /// Short-circuits on a null package, so Package is only dereferenced when one is set.
    /// </summary>
    public bool IsAzureAuthenticationRequired => IsCentralEnrollmentPackage && Package.IsAzureAuthenticationRequired;

    /// <summary>
    /// Filled from the "ReturnDelegate" query parameter; when set, SaveKey invokes it instead of
    /// navigating to the key details page.
    /// </summary>
    Action? navigationCallBackAction;
    public Action? NavigationCallBackAction
    {
        set
        {
            if (object.Equals(navigationCallBackAction, value))
                return;

            navigationCallBackAction = value;
            OnPropertyChanged();
        }
        get => navigationCallBackAction;
    }

    private IPinDecoderService PinDecoderService { get; }
    private IKeyStoreService KeyStoreService { get; }
    private IToastMessage ToastMessage { get; }
    private IAzureADService AzureADService { get; }

    public EnrollmentPageViewModel(INavigationService navigationService, 
        IPageDialogService pageDialogService,
        IPinDecoderService pinDecoderService,
        IKeyStoreService keyStoreService,
        IToastMessage toastMessage,
        IAzureADService azureADService, 
        IConnectivity connectivity) : base(navigationService, pageDialogService, connectivity)
    {
        Title = AppStrings.EnrollmentTitle;

        PinDecoderService = pinDecoderService;
        KeyStoreService = keyStoreService;
        ToastMessage = toastMessage;
        AzureADService = azureADService;
        IsButtonEnabled = false;
    }

    [RelayCommand]
    async void NavigateBackToMainPage()
    {
        // Uses an absolute Shell route, so the main page becomes the root instead of being pushed
        // on top of this page.
        await NavigationService.NavigateToAsync("//MainPage");
    }

    [RelayCommand]
    async void CancelPassPhrase(BorderlessEntry entry)
    {
        await HideKeyboard(entry);

        // Navigates to the main page only when the user confirms; choosing Cancel keeps the user
        // on this page with the entered passphrase.
        if (await PageDialogService.DisplayAlertAsync(AppStrings.PassphraseCancel, AppStrings.PassphraseCancelMessage,
            AppStrings.Ok,
            AppStrings.Cancel))
        {
            await NavigationService.NavigateToAsync("//MainPage");
        }
    }

    /// <summary>
    /// Precondition for ValidatePassPhrase: false with no package, otherwise it needs a non-empty
    /// passphrase when the package requires one and a valid email when Azure authentication is
    /// required. For example, a passphrase-only package with PassPhrase "" gives false and with
    /// "abc" gives true.
    /// </summary>
    public bool ValidatePassPhraseCanExecute()
    {
        if (Package is null)
        {
            return false;
        }

        bool result = true;

        if (Package.IsPassPhraseRequired)
        {
            result = result && !string.IsNullOrEmpty(PassPhrase);
        }

        if (IsAzureAuthenticationRequired)
        {
            result &= EmailAddress.IsValidEmail(true);
        }

        return result;
    }

    [RelayCommand]
    async void ValidatePassPhrase(BorderlessEntry entry)
    {
        await HideKeyboard(entry);

        // When the inputs fail validation, the command returns silently before IsBusy is set, and
        // no alert is shown.
        if (!ValidatePassPhraseCanExecute())
        {
            return;
        }

        try
        {
            IsBusy = true;

            // Each later check runs only while no earlier one has failed, and IsKeyInKeyStore
            // returning true counts as an error here. Each failing step has already shown its own
            // alert or navigated back, so this method only needs to return.
            bool isErrorOccurred = await IsKeyInKeyStore();

            if (!isErrorOccurred)
            {
                isErrorOccurred = !await IsPassPhraseValid();
            }

            if (!isErrorOccurred)
            {
                // Azure sign-in is attempted only after the passphrase passes, so a wrong
                // passphrase never leads to a login prompt.
                isErrorOccurred = IsAzureAuthenticationRequired &&
                    !await IsUserAzureAuthenticated(EmailAddress, Package.AADRevocation);
            }

            if (isErrorOccurred)
            {
                return;
            }

            await SaveKey();
        }
        finally
        {
            // Runs on every exit from the try, including the early return on error, so IsBusy is
            // always reset.
            IsBusy = false;
        }
    }

    async Task HideKeyboard(BorderlessEntry entry, CancellationToken token = default)
    {
        await entry.HideKeyboardAsync(token);
    }
    async Task<bool> IsPassPhraseValid()
    {
        // Packages without a passphrase pass immediately without touching the retry counter.
        if (!Package!.IsPassPhraseRequired)
        {
            return true;
        }

        try
        {
            Status = AppStrings.ValidatePassPhrase;

            // HasValidPassPhrase receives only the package, so the trimmed passphrase is written
            // into it first; on failure it is set back to an empty string below.
            Package!.Passphrase = PassPhrase!.Trim();

            string errorTitle = AppStrings.InvalidPassPhrase;
            string errorMessage = AppStrings.InvalidPassPhraseMessage;

            var status = PinDecoderService.HasValidPassPhrase(Package);

            // Valid and InvalidQr are handled explicitly; every other status keeps the generic
            // invalid-passphrase title and message and counts as a failed attempt.
            switch (status)
            {
                case ValidatePassPhraseStatus.Valid: 
                    {
                        PassPhraseRetryCount = 0;
                        return true;
                    }
                case ValidatePassPhraseStatus.InvalidQr:
                    {
                        errorTitle = AppStrings.InvalidPassPhraseOrQRCode;
                        errorMessage = AppStrings.InvalidPassPhraseOrQRCodeMessage;
                        break;
                    }
            }

            // The count is incremented before CanRetryAgain sees it, so the third wrong passphrase
            // passes 3. When CanRetryAgain returns true, the specific error alert is shown and the
            // user may try again; otherwise the page navigates back.
            PassPhraseRetryCount++;
            Package!.Passphrase = string.Empty;

            if (await CanRetryAgain(PassPhraseRetryCount, errorTitle, AppStrings.InvalidPassphraseExceededMessage, AppStrings.InvalidPassphraseRetryCountWarning,
            PageDialogService, ToastMessage))
            {
                await PageDialogService.DisplayAlertAsync(errorTitle!, errorMessage, AppStrings.Ok);
            }
            else
            {
                await NavigateBack();
            }  
     
            return false;
        }
        catch (QRCodeTamperedException ex)
        {
            // Exceptions return false through the final return without incrementing
            // PassPhraseRetryCount; a tampered QR code and all other errors are reported with
            // different error codes.
            Log.Logger.Error(ex, "QRCodeTamperedException Error: {Stacktrace}", ex.StackTrace);
            await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.QR_CODE_HAS_ENCRYPTION),
                AppStrings.Ok);
        }
        catch (Exception ex)
        {
            Log.Logger.Error(ex, "HasValidPassPhrase Error: {Stacktrace}", ex.StackTrace);
            await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.PASS_PHRASE_EXCEPTION),
                AppStrings.Ok);
        }

        return false;
    }

    async Task<bool> IsUserAzureAuthenticated(string emailAddress, string? aadRevocation)
    {
        try
        {
            // Returns true early when no Azure check is needed, but the finally block still calls
            // Logout.
            if (!IsAzureAuthenticationRequired)
            {
                return true;
            }

            // Without network access, only a toast is shown and the domain retry counter is left
            // unchanged.
            if (!HasNetworkAccess)
            {
                ToastMessage.LongAlert(AppStrings.NoNetworkAccess);
                return false;
            }

            // The domain is compared before any sign-in, so a mismatched email is rejected without
            // contacting Azure AD. Each mismatch increments InvalidDomainRetryCount, and as with
            // passphrases, CanRetryAgain chooses between another attempt and navigating back.
            if (!SureAdmin.Core.Common.AreEmailDomainsEqual(emailAddress, aadRevocation))
            {
                InvalidDomainRetryCount++;

                if (await CanRetryAgain(InvalidDomainRetryCount, AppStrings.AuthenticationFailed,
                    FormatError(AppStrings.AzureAuthenticationFailedExceededRetryWithErrorCode, ErrorCode.NO_MATCH_USER_ENROLLED),
                    AppStrings.InvalidDomainRetryCountWarning,
                    PageDialogService, ToastMessage))
                {
                    await PageDialogService.DisplayAlertAsync(AppStrings.AuthenticationFailed, 
                        FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode, ErrorCode.NO_MATCH_USER_ENROLLED),
                        AppStrings.Ok);
                }
                else
                {
                    await NavigateBack();
                } 
                
                return false;
            }

            // needed to ensure proper account selection during login
            InvalidDomainRetryCount = 0;

            await AzureADService.Logout();
            // The login response serves as the token for the later user and group lookups; an
            // empty or null response is treated as a failed token request.
            var response = await AzureADService.Login(AppConstants.AzureDirectoryReadScopes);

            if (string.IsNullOrEmpty(response))
            {
                await PageDialogService.DisplayAlertAsync(AppStrings.AuthenticationFailed, FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode,
                    ErrorCode.ERROR_IN_ACQUIRING_AUTH_TOKEN), AppStrings.Ok);
                return false;
            }

            var user = await AzureADService.GetAzureADUser(response);

            if(user is null)
            {
                await PageDialogService.DisplayAlertAsync(AppStrings.AuthenticationFailed, FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode,
                    ErrorCode.ERROR_IN_GETTING_USER_FROM_AAD), AppStrings.Ok);
                return false;
            }

            if (emailAddress.ToLower().Trim() != user.UserPrincipalName.ToLower().Trim())
            {
                await PageDialogService.DisplayAlertAsync(AppStrings.AuthenticationFailed, FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode,
                    ErrorCode.ERROR_IN_MATCHING_USER), AppStrings.Ok);
                return false;
            }

            // The user is accepted only if one of their groups has a Mail value equal to the
            // package's AADRevocation, ignoring case and surrounding spaces; a null group list
            // yields a null group and the groups error code.
            var userGroups = await AzureADService.GetAzureADUserGroups(user, response);

            // SingleOrDefault throws if two groups share the same mail value; the second catch
            // below reports it.
            var group = userGroups?.Groups?.SingleOrDefault(g => g.Mail?.ToLower().Trim() == aadRevocation!.ToLower().Trim());

            if(group is null)
            {
                await PageDialogService.DisplayAlertAsync(AppStrings.AuthenticationFailed, FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode,
                    ErrorCode.ERROR_IN_GETTING_AAD_GROUPS), AppStrings.Ok);
                return false;
            }

            //non - empty Mail user group found user is authenticated
            return true;
        }
        catch (MsalClientException ex)
        {
            // MSAL client-side failures get their own alert title and error code; any other
            // exception is handled by the next catch.
            Log.Logger.Error(ex, "{Stacktrace}", ex.StackTrace);
            await PageDialogService.DisplayAlertAsync(AppStrings.AzureAuthenticationFailed, FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode,
                ErrorCode.ERROR_IN_AZURE_AUTHENTICATION), AppStrings.Ok);
            return false;
        }
        catch (Exception ex)
        {
            // Any other failure, such as the directory being unreachable, is reported too.
            Log.Logger.Error(ex, "{Stacktrace}", ex.StackTrace);
            await PageDialogService.DisplayAlertAsync(AppStrings.AuthenticationFailed, FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode,
                ErrorCode.AzureADUnknownError), AppStrings.Ok);
            return false;
        }
        finally
        {
            //sign out from azure for next authentication to go through
            await AzureADService.Logout();
        }
    }

    /// <summary>
    /// With no package, the page is left at once; otherwise ProcessEnrollment runs and IsBusy is
    /// cleared afterwards.
    /// </summary>
    public async void OnNavigatedTo()
    {
        if (Package is null)
        {
            await NavigateBack();
            return;
        }

        await ProcessEnrollment();
        IsBusy = false;
    }

    public void ClearState()
    {
        // Package is reset to a new empty package rather than null, so IsCentralEnrollmentPackage
        // reads true after this call.
        Package = new ();
        Status = string.Empty;
        Pin = string.Empty;
        PinText = string.Empty;
        PassPhrase = string.Empty;
        EmailAddress = string.Empty;
        PassPhraseRetryCount = 0;
        InvalidDomainRetryCount = 0;
    }

    async Task ProcessEnrollment()
    {
        //we don't want to process since we already have the package saved in the device
        if (await IsKeyInKeyStore())
        {
            await NavigateBack();
            return;
        }

        // Passphrase packages stop here and wait for the user to run ValidatePassPhrase, which
        // performs the checks and saves.
        if (Package!.IsPassPhraseRequired)
        {
            return;
        }

        // Only packages without a passphrase reach this validation; each non-valid result shows an
        // alert and navigates back.
        var result = PinDecoderService.ValidateUnEncryptedEnrollmentPackage(Package);

        switch (result)
        {
            case UnEncryptedEnrollmentStatus.InvalidEncryption:
                {
                    await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.QR_CODE_HAS_ENCRYPTION),
                        AppStrings.Ok);
                    await NavigateBack();
                    return;
                }
            case UnEncryptedEnrollmentStatus.Error:
            default:
                {
                    await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRCode, AppStrings.InvalidQRCodeMessage,
                    AppStrings.Ok);
                    await NavigateBack();
                    return;
                }
            case UnEncryptedEnrollmentStatus.Valid:
                {
                    // Azure-protected packages stop here without saving; ValidatePassPhrase later
                    // signs the user in and calls SaveKey.
                    if (IsAzureAuthenticationRequired)
                    {
                        break;
                    }

                    // Self-enrollment packages need a decoded PIN before saving; a null or empty
                    // PIN means GenerateEnrollmentPin has already shown its alert.
                    if (IsSelfEnrollmentPackage)
                    {
                        PinText = AppStrings.EnrollmentPin;
                        Status = AppStrings.GeneratingPinStatus;

                        Pin = await GenerateEnrollmentPin(Package);

                        if(string.IsNullOrEmpty(Pin))
                        {
                            await NavigateBack();
                            return;
                        }
                    }

                    // Central packages that are neither Azure-protected nor self-enrollment go
                    // straight to saving.
                    await SaveKey();
                    break;
                }
        }
    }

    private async Task<bool> IsKeyInKeyStore()
    {
        // Shows the key-exists alert whenever it returns true, so callers treat true as an error
        // that has already been reported.
        if (KeyStoreService.ContainsKey(Package?.KeyId))
        {
            await PageDialogService.DisplayAlertAsync(AppStrings.KeyAlreadyExists, AppStrings.KeyAlreadyExistsMessage, AppStrings.Ok);
            return true;
        }

        return false;
    }

    /// <summary>
    /// The decode runs on a thread pool thread through Task.Run, and each status other than Valid
    /// then shows its matching alert. The decoded pin is returned whatever the status, so the
    /// caller checks it itself.
    /// </summary>
    public async Task<string> GenerateEnrollmentPin(EnrollmentPackage package)
    {
        var (pin, result) = await Task.Run(() => { return PinDecoderService.GetEnrollmentPin(package); });

        switch (result)
        {
            case PinDecodeStatus.InvalidPinLength:
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.INVALID_PIN_LENGTH),
                    AppStrings.Ok);
                break;
            case PinDecodeStatus.ChecksumMissmatch:
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.PIN_CHECKSUM_MISMATCH),
                    AppStrings.Ok);
                break;
            case PinDecodeStatus.NoMatchingKey:
                await PageDialogService.DisplayAlertAsync(AppStrings.NoMatchingKey, AppStrings.NoMatchingKeyMessage,
                    AppStrings.Ok);
                break;
            case PinDecodeStatus.InvalidQr:
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.QR_CODE_HAS_ENCRYPTION),
                    AppStrings.Ok);
                break;
            case PinDecodeStatus.QrMissingEncryption:
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.QR_CODE_MISSING_ENCRYPTION),
                    AppStrings.Ok);
                break;
            case PinDecodeStatus.Valid:
                break;
            default:
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.PASS_PHRASE_EXCEPTION),
                    AppStrings.Ok);
                break;
        }

        return pin;
    }

    async Task SaveKey()
    {
        // Repeats the duplicate check, so an existing key with the same KeyId is never replaced
        // and the user sees the key-exists alert instead.
        if (await IsKeyInKeyStore())
        {
            return;
        }

        // Packages that may not be kept on the device still go on to the details page or the
        // callback without being stored. The flag is read before navigating, because leaving the
        // page clears Package.
        bool canSaveKeyOnDevice = Package!.CanSaveKeyOnDevice;
        if (canSaveKeyOnDevice)
        {
            KeyStoreService.Set(Package!.KeyId, Package);
        }

        if (NavigationCallBackAction is null)
        {
            // The package is handed to the key details page under the query key "Package".
            Dictionary<string, object> parameters = new ()
            {
                {nameof(Package), Package }
            };

            //move to key detail page without QR code page as previous page
            await NavigationService.NavigateToAsync(AppConstants.KeyDetailsPageSkipPreviousPageNavigation, parameters);
            
            // As in the callback branch, the saved message is shown only when the key was stored.
            if (canSaveKeyOnDevice)
            {
                ToastMessage.LongAlert(AppStrings.KeySaved);
            }
        }
        else
        {
            // With a callback set, no navigation happens here, and where the user goes next is
            // left to the callback.
            NavigationCallBackAction.Invoke();

            if (canSaveKeyOnDevice)
            {
                ToastMessage.LongAlert(AppStrings.KeySaved);
            }
        }
    }
}
