/*
 * Turns a challenge-response package received as a navigation query parameter into an unlock PIN
 * shown on the page. OnNavigatedTo starts the flow. When the package says its key is held in a key
 * management server, the view model logs in there, requests the PIN and logs out again. Otherwise
 * it finds the matching enrollment package in the local key store and decodes the PIN on the
 * device. For a central enrollment package that requires Azure AD, the PIN is held back until the
 * AzureAuthenticate command checks the entered email, signs in, matches the user and confirms
 * group membership. Bindings read the shared state (Package, EnrollmentPackage, Status, Pin,
 * IsBusy and the retry counter), and ClearState resets it for the next challenge.
 */
using System.Diagnostics;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Helpers;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Models;
using IXVEVO.SureAdmin.Core;
using IXVEVO.SureAdmin.Core.Interfaces;
using IXVEVO.SureAdmin.Core.Models;
using Microsoft.Identity.Client;
using Microsoft.Maui.Networking;
using IConnectivity = Microsoft.Maui.Networking.IConnectivity;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using AppStrings = IXVEVO.Phone.BEAM.Resources.AppStrings.Strings;
using IXVEVO.Phone.BEAM.Services;
using Refit;
using Serilog;
using Utils = IXVEVO.Phone.BEAM.Helpers.Utils;

namespace IXVEVO.Phone.BEAM.ViewModels
{
    [QueryProperty("Package", "ChallengeResponsePackage")]
    [QueryProperty("EnrollmentPackage", "EnrollmentPackage")]
    public partial class ChallengeResponsePageViewModel : NetworkViewModelBase
    {
        #region Properties
        /// <summary>
        /// Injected services, assigned once in the constructor and never replaced afterwards.
        /// </summary>
        private IPinDecoderService PinDecoderService { get; }
        private IKeyStoreService KeyStoreService { get; }
        private IToastMessage ToastMessage { get; }
        private IAzureADService AzureADService { get; }
        private QrCodeBitmapConvertor QrCodeBitmapConvertor { get; }
        private IQrCodeScanningService ScanningService { get; }
        private ISerializerService SerializerService { get; }
        private IKeyManagementService KeyManagementService { get; }

        /// <summary>
        /// IsAzureAuthenticationRequired and ShowPinUI are both computed from this package, so a
        /// change here must notify them too. Without that, the page would keep showing the PIN or
        /// email UI chosen for the previous package.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAzureAuthenticationRequired))]
        [NotifyPropertyChangedFor(nameof(ShowPinUI))]
        private EnrollmentPackage enrollmentPackage;
        [ObservableProperty] private string emailAddress;
        /// <summary>
        /// Filled from the "ChallengeResponsePackage" navigation parameter through the
        /// QueryProperty attribute on the class. EnrollmentPackage is filled the same way from
        /// "EnrollmentPackage".
        /// </summary>
        [ObservableProperty] private ChallengeResponsePackage package;
        [ObservableProperty] private bool isButtonEnabled;

        private string status;
        private string pin;
        private string pinText;
        private bool isAzureADAuthenticationCompleted;
        private int invalidDomainRetryCount;

        public string Status { get => status; set => SetProperty(ref status, value); }
        public string Pin { get => pin; set => SetProperty(ref pin, value); }
        public string PinText { get => pinText; set => SetProperty(ref pinText, value); }

        /// <summary>
        /// Written by hand rather than through SetProperty so that a change also raises ShowPinUI,
        /// which reads this value. The equality check means setting the same value raises no
        /// notifications.
        /// </summary>
        public bool IsAzureAuthenticationCompleted
        {
            get => isAzureADAuthenticationCompleted;
            set
            {
                if (isAzureADAuthenticationCompleted == value)
                    return;
                isAzureADAuthenticationCompleted = value;
                OnPropertyChanged(nameof(ShowPinUI));
                OnPropertyChanged(nameof(IsAzureAuthenticationCompleted));
            }
        }

        /// <summary>
        /// Counts consecutive email-domain mismatches in IsUserAzureAuthenticated. It returns to
        /// zero once a domain matches, and also in ClearState.
        /// </summary>
        public int InvalidDomainRetryCount { get => invalidDomainRetryCount; set => SetProperty(ref invalidDomainRetryCount, value); }

        //Azure
        public bool IsAzureAuthenticationRequired => EnrollmentPackage is CentralEnrollmentPackage centralEnrollmentPackage && centralEnrollmentPackage.IsAzureAuthenticationRequired;

        /// <summary>
        /// Worked cases: no Azure requirement gives true; required and completed gives true;
        /// required but not yet completed gives false, so only the email entry is shown until
        /// authentication succeeds.
        /// </summary>
        public bool ShowPinUI => !IsAzureAuthenticationRequired || IsAzureAuthenticationCompleted;
        #endregion

        #region Constructor
        public ChallengeResponsePageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IPinDecoderService pinDecoderService, IKeyStoreService keyStoreService, IToastMessage toastMessage, IAzureADService azureADService, IConnectivity connectivity, QrCodeBitmapConvertor qrCodeBitmapConvertor, IQrCodeScanningService scanningService, ISerializerService serializerService, IKeyManagementService keyManagementService) : base(navigationService, pageDialogService, connectivity)
        {
            Title = AppStrings.ChallengeResponsePageTitle;
            this.PinDecoderService = pinDecoderService;
            this.KeyStoreService = keyStoreService;
            this.ToastMessage = toastMessage;
            this.AzureADService = azureADService;
            this.QrCodeBitmapConvertor = qrCodeBitmapConvertor;
            this.ScanningService = scanningService;
            this.SerializerService = serializerService;
            this.KeyManagementService = keyManagementService;
            IsButtonEnabled = false;
        }
        #endregion

        #region Commands
        /// <summary>
        /// Checked at the start of AzureAuthenticate, which returns without signing in when this is
        /// false. In that case the finally block there still clears Status and IsBusy.
        /// </summary>
        public bool AzureAuthenticateCanExecute() => IsAzureAuthenticationRequired && Common.IsValidEmail(EmailAddress, true);

        [RelayCommand]
        private async void AzureAuthenticate(BorderlessEntry entry)
        {
            // Busy state and status are set before the try, so the finally block restores them on
            // every path inside it, including both early returns.
            IsBusy = true;
            Status = AppStrings.GeneratingPinStatus;
            await HideKeyboard(entry);
            try
            {
                if (!AzureAuthenticateCanExecute())
                    return;

                // On failure, IsUserAzureAuthenticated has already shown its own dialog or
                // navigated away, so this method just stops.
                var isUserAuthenticated = await IsUserAzureAuthenticated();
                if (!isUserAuthenticated)
                {
                    return;
                }

                // Completion is marked before the PIN is generated so that ShowPinUI flips to true
                // and the PIN area is visible while GetUnlockPin runs.
                IsAzureAuthenticationCompleted = true;
                await GetUnlockPin();
            }
            finally
            {
                Status = string.Empty;
                IsBusy = false;
            }
        }

        [RelayCommand]
        private async void CancelAzureAuthentication(BorderlessEntry entry)
        {
            await HideKeyboard(entry);
            // Returns true only for the Ok button; choosing Cancel leaves the user on this page
            // with the entered email intact.
            var answer = await PageDialogService.DisplayAlertAsync(AppStrings.UnlockKeyCancel, AppStrings.UnlockKeyCancelMessage, AppStrings.Ok, AppStrings.Cancel);
            if (answer)
                await NavigationService.NavigateToAsync("//MainPage");
        }

        [RelayCommand]
        private async void NavigateBackToMainPage()
        {
            await NavigationService.NavigateToAsync("//MainPage");
        }
        #endregion

        #region Code behind
        /// <summary>
        /// The default token can never be cancelled, so hiding the keyboard always runs to
        /// completion.
        /// </summary>
        async Task HideKeyboard(BorderlessEntry entry, CancellationToken token = new CancellationToken())
        {
            await entry.HideKeyboardAsync(token);
        }

        /// <summary>
        /// Called when the page appears. Without a package there is nothing to decode, so it leaves
        /// at once: on Android it goes to the main page route, on other platforms it navigates
        /// back.
        /// </summary>
        public async void OnNavigatedTo()
        {
            if (Package == null)
            {
                if(DeviceInfo.Current.Platform == DevicePlatform.Android)
                    await NavigationService.NavigateToAsync("//MainPage");
                else
                    await NavigateBack();
                return;
            }

            // The KMS path already clears IsBusy in its own finally block; this line covers the
            // local decoding paths, which do not reset it themselves.
            await GenerateUnlockPin();

            IsBusy = false;
        }

        /// <summary>
        /// The KMS path skips the enrollment lookup entirely. Otherwise an enrollment package
        /// passed in by navigation is used, and only when there is none is the key store searched
        /// by KeyId. When Azure authentication is required, the method stops before decoding and
        /// the PIN waits for the AzureAuthenticate command.
        /// </summary>
        private async Task GenerateUnlockPin()
        {
            if (Package.IsKeyStoredInKms)
            {
                PinText = AppStrings.UnlockPin;
                Pin = await GetUnlockPinFromKms();
                if (string.IsNullOrEmpty(Pin))
                {
                    // An empty PIN means the KMS request has already shown its error dialog, so
                    // the user is returned to the root page.
                    await NavigationService.GoBackToRoot();
                }

                return;
            }

            if (EnrollmentPackage == null)
            {
                EnrollmentPackage = await GetEnrollmentPackage(Package);
            }

            // Still null only when GetEnrollmentPackage found no key, and that method has already
            // alerted the user and navigated back.
            if (EnrollmentPackage == null)
            {
                return;
            }

            if (IsAzureAuthenticationRequired)
            {
                return;
            }

            await GetUnlockPin();
        }

        private async Task<string> GetUnlockPinFromKms()
        {
            IsBusy = true;
            Status = AppStrings.ConnectingToKMSServer;
            try
            {
                // Every failure path returns an empty string, which GenerateUnlockPin treats as a
                // signal to go back to the root page.
                if (!HasNetworkAccess)
                {
                    await DisplayAlert(AppStrings.NoNetworkAccessTitle, AppStrings.NoNetworkAccess);
                    return string.Empty;
                }

                // Missing or empty scopes fall back to the default directory-read scopes, and
                // these are written back into Package so the following Login call uses them.
                if (Package.Scopes == null || Package.Scopes.Length == 0)
                {
                    Package.Scopes = AppConstants.AzureDirectoryReadScopes;
                }

                // Login must succeed before GetUnlockPin is called. The finally block calls Logout
                // on every exit, including the early return taken before Login.
                await KeyManagementService.Login(Package.KmsApiUrl, Package.Scopes);
                Status = AppStrings.RequestingPin;
                string pin = await KeyManagementService.GetUnlockPin(Package);
                if (string.IsNullOrEmpty(pin))
                {
                    await DisplayAlert(AppStrings.InvalidQRImage, Utils.FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.GeneralError));
                    return string.Empty;
                }

                return pin;
            }
            catch (ApiException ex)
            {
                await HandleApiException(ex);

                return string.Empty;
            }
            catch (MsalClientException ex)
            {
                Log.Error(ex, "{Stacktrace}", ex.StackTrace);
                await DisplayAlert(AppStrings.AzureAuthenticationFailed, AppStrings.AzureAuthenticationFailedMessage);

                return string.Empty;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Stacktrace}", ex.StackTrace);
                await DisplayAlert(title: AppStrings.InvalidQRImage, message: Utils.FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.GeneralError));
                return string.Empty;
            }
            finally
            {
                Status = null;
                IsBusy = false;
                await KeyManagementService.Logout();
            }
        }

        /// <summary>
        /// Looks up the stored enrollment package by the challenge's KeyId. When none matches, it
        /// shows a dialog, navigates back and returns null, so the caller stops.
        /// </summary>
        private async Task<EnrollmentPackage> GetEnrollmentPackage(ChallengeResponsePackage challengeResponsePackage)
        {
            var package = KeyStoreService.Get(challengeResponsePackage.KeyId);
            if (package == null)
            {
                await PageDialogService.DisplayAlertAsync(AppStrings.NoMatchingKey, AppStrings.NoMatchingKeyMessage, AppStrings.Ok);
                await NavigateBack();
                return null;
            }

            return package;
        }

        /// <summary>
        /// A one-time package that needs no passphrase is returned as it is. A one-time package
        /// that needs a passphrase, or a package of any other type, sends the user to
        /// EnrollmentPage and returns null.
        /// </summary>
        private async Task<EnrollmentPackage> EnrollPackage(EnrollmentPackage package, ChallengeResponsePackage challengeResponsePackage)
        {
            // Captures both packages. When EnrollmentPage invokes it, it navigates back to this
            // page and passes them as query parameters, so the QueryProperty attributes refill
            // Package and EnrollmentPackage.
            async void ReturnDelegate()
            {
                await NavigationService.NavigateToAsync(AppConstants.ChallengeResponsePageSkipPreviousPageNavigation,
                    new Dictionary<string, object> { { "EnrollmentPackage", package }, { "ChallengeResponsePackage", challengeResponsePackage } });
            }

            if (package is OneTimeUseEnrollmentPackage)
            {
                if (package.IsPassPhraseRequired)
                {
                    await NavigationService.NavigateToAsync("EnrollmentPage", new Dictionary<string, object> { { "EnrollmentPackage", package }, { "ReturnDelegate", (Action)ReturnDelegate } });
                    return null;
                }
            }
            else
            {
                await NavigationService.NavigateToAsync("EnrollmentPage", new Dictionary<string, object> { { "EnrollmentPackage", package }, { "ReturnDelegate", (Action)ReturnDelegate } });
                return null;
            }

            return package;
        }

        /// <summary>
        /// Requires EnrollmentPackage to be set, because its KeyId is read once a PIN has been
        /// obtained.
        /// </summary>
        private async Task GetUnlockPin()
        {
            PinText = AppStrings.UnlockPin;
            Status = AppStrings.GeneratingPinStatus;
            Pin = await GeneratePin(Package);
            if (string.IsNullOrEmpty(Pin))
            {
                await NavigationService.NavigateToAsync("//MainPage");
            }
            else
            {
                // Only an entry that already exists under this KeyId gets its LastAccessed time,
                // stored in UTC, refreshed. A package that is not in the store is not added by
                // this step.
                if (KeyStoreService.ContainsKey(EnrollmentPackage.KeyId))
                {
                    EnrollmentPackage.LastAccessed = DateTime.UtcNow;
                    KeyStoreService.Set(EnrollmentPackage.KeyId, EnrollmentPackage);
                }
            }
        }

        /// <summary>
        /// Shows one dialog for each status except Success, then returns result.Pin whatever the
        /// status was. GetUnlockPin treats a null or empty PIN as failure and goes to the main
        /// page.
        /// </summary>
        private async Task<string> GeneratePin(ChallengeResponsePackage package)
        {
            var result = PinDecoderService.GetUnlockPin(package, EnrollmentPackage);
            switch (result.Status)
            {
                case PinDecodeStatus.InvalidVersionOrPayload:
                    await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, Utils.FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.VersionNumber), AppStrings.Ok);
                    break;
                case PinDecodeStatus.PassPhraseRequired:
                    await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, Utils.FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.PassPhraseRequired), AppStrings.Ok);
                    break;
                case PinDecodeStatus.NoMatchingKey:
                    await PageDialogService.DisplayAlertAsync(AppStrings.NoMatchingKey, AppStrings.NoMatchingKeyMessage, AppStrings.Ok);
                    break;
                case PinDecodeStatus.InvalidPassPhrase:
                    await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, Utils.FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.DecryptionFailure), AppStrings.Ok);
                    break;
                case PinDecodeStatus.Success:
                    break;
                default:
                    await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, Utils.FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.GeneralError), AppStrings.Ok);
                    break;
            }

            return result.Pin;
        }
        
        /// <summary>
        /// The checks run in a fixed order, and each failure shows its own dialog: required at all,
        /// network, email domain, token, user lookup, user match, then group membership. The
        /// finally block calls Logout on every path, including the early success when no
        /// authentication is required.
        /// </summary>
        async Task<bool> IsUserAzureAuthenticated()
        {
            try
            {
                if (!IsAzureAuthenticationRequired)
                {
                    return true;
                }

                if (!HasNetworkAccess)
                {
                    ToastMessage.LongAlert(AppStrings.NoNetworkAccess);
                    return false;
                }

                // IsAzureAuthenticationRequired, checked above, is true only for a
                // CentralEnrollmentPackage, so this cast matches that check.
                var centralEnrollmentPackage = (CentralEnrollmentPackage)EnrollmentPackage;
                if (!Common.AreEmailDomainsEqual(EmailAddress, centralEnrollmentPackage.AADRevocation))
                {
                    // The counter is incremented before Utils.CanRetryAgain sees it. When that
                    // call returns true, the domain error is shown and the user may try again;
                    // otherwise the page navigates back. Both branches report failure.
                    InvalidDomainRetryCount++;
                    if (await Utils.CanRetryAgain(InvalidDomainRetryCount, AppStrings.AuthenticationFailed,
                            Utils.FormatError(AppStrings.AzureAuthenticationFailedExceededRetryWithErrorCode, ErrorCode.InvalidEmailDomain),
                            AppStrings.InvalidDomainRetryCountWarning, PageDialogService, ToastMessage))
                    {
                        await DisplayAlert(AppStrings.AuthenticationFailed, Utils.FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode, ErrorCode.InvalidEmailDomain));
                    }
                    else
                    {
                        await NavigateBack();
                    }

                    return false;
                }
                InvalidDomainRetryCount = 0;

                // An empty or null token counts as failure. Sign-in exceptions are handled by the
                // MsalClientException catch below.
                var token = await AzureADService.Login(AppConstants.AzureDirectoryReadScopes);

                if (string.IsNullOrEmpty(token))
                {
                    await DisplayAlert(AppStrings.AuthenticationFailed, Utils.FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode, ErrorCode.AuthenticationTokenNullError));
                    return false;
                }

                var user = await AzureADService.GetAzureADUser(token);
                if (user == null)
                {
                    await DisplayAlert(AppStrings.AuthenticationFailed, Utils.FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode, ErrorCode.GraphAzureAPIResponseNotValid));
                    // A failed user lookup removes the stored key as well as reporting the error.
                    DeleteKey();
                    return false;
                }

                if (EmailAddress.ToLower().Trim() != user.UserPrincipalName.ToLower().Trim())
                {
                    await DisplayAlert(AppStrings.AuthenticationFailed, Utils.FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode, ErrorCode.UserNotMatchingError));
                    return false;
                }

                var groupCollection = await AzureADService.GetAzureADUserGroups(user, token);
                // SingleOrDefault throws if two groups share the revocation address; the catch below
                // reports it. Groups without a mail address never match.
                var groups = groupCollection?.Groups?.SingleOrDefault(g => g.Mail?.ToLower().Trim() == centralEnrollmentPackage.AADRevocation.ToLower().Trim());
                // Null when no group matches, and also when the group collection or its Groups
                // list is null. In every such case the stored key is deleted.
                if (groups == null)
                {
                    await DisplayAlert(AppStrings.AuthenticationFailed, Utils.FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode, ErrorCode.UnauthorizedWithAAD));
                    DeleteKey();
                    return false;
                }

                return true;
            }
            catch (MsalClientException ex)
            {
                Log.Error(ex, "{Stacktrace}", ex.StackTrace);
                await DisplayAlert(AppStrings.AzureAuthenticationFailed, Utils.FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode, ErrorCode.AuthenticationTokenAcquisitionFailure));
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "{Stacktrace}", ex.StackTrace);
                await DisplayAlert(AppStrings.AuthenticationFailed, Utils.FormatError(AppStrings.AzureAuthenticationFailedWithErrorCode, ErrorCode.AzureADUnknownError));
                return false;
            }
            finally
            {
                await AzureADService.Logout();
            }
        }

        /// <summary>
        /// Shows a toast, removes the stored key synchronously, then navigates back. Because it is
        /// async void, callers continue at once and return false while the navigation may still be
        /// in progress.
        /// </summary>
        async void DeleteKey()
        {
            ToastMessage.LongAlert(AppStrings.DeleteKeyAuthorizationFailed);
            KeyStoreService.Remove(EnrollmentPackage.KeyId);
            await NavigateBack();
        }

        /// <summary>
        /// Resets the challenge to an empty object, so bindings keep reading a non-null package, and
        /// the enrollment package to null, so the next challenge looks its key up again. The retry
        /// count restarts at zero.
        /// </summary>
        public void ClearState()
        {
            Status = string.Empty;
            Pin = string.Empty;
            PinText = string.Empty;
            Package = new();
            EnrollmentPackage = null;
            EmailAddress = string.Empty;
            // Resetting through the property raises ShowPinUI, so the next package that needs
            // Azure authentication starts with the PIN hidden.
            IsAzureAuthenticationCompleted = false;
            InvalidDomainRetryCount = 0;
        }
        #endregion

        #region Private
        /// <summary>
        /// Helper that shows a dialog with a single Ok button, used for one-way messages.
        /// </summary>
        private async Task DisplayAlert(string title, string message)
        {
            await PageDialogService.DisplayAlertAsync(title, message, AppStrings.Ok);
        }

        /// <summary>
        /// Starts from the general error text and default(ErrorCode), then refines them from the
        /// server's error code. Codes about the QR payload map to the invalid-QR message, and codes
        /// about licensing, authentication or tokens map to the server-error message. Any other
        /// code keeps the general text but is still shown.
        /// </summary>
        private async Task HandleApiException(ApiException rex)
        {
            var title = AppStrings.GeneralError;
            var error = AppStrings.GeneralErrorWithErrorCode;

            var code = default(ErrorCode);

            try
            {
                // The null-conditional check skips parsing when there is no response body. With a
                // null exception, the logging line below throws instead, and the catch shows the
                // general message with the default code.
                if (rex?.HasContent == true)
                {
                    var content = JsonConvert.DeserializeObject<ApiExceptionContent>(rex.Content);
                    // Casting the integer to ErrorCode accepts any value; values the switch does
                    // not list keep the general title and message.
                    code = (ErrorCode)content.ErrorCode;

                    switch (code)
                    {
                        case ErrorCode.GeneralError:
                        case ErrorCode.InvalidNonce:
                        case ErrorCode.KmsPushPayloadMac:
                        case ErrorCode.UnknownPinRequest:
                        case ErrorCode.VersionNumber:
                        case ErrorCode.PassPhraseRequired:
                            title = AppStrings.InvalidQRImage;
                            error = AppStrings.InvalidQRCodeMessageWithErrorCode;
                            break;
                        case ErrorCode.ExceedMaximumRetry:
                        case ErrorCode.KMSLicenseExpired:
                        case ErrorCode.UserAuthRequired:
                        case ErrorCode.InvalidTokenApp:
                        case ErrorCode.InvalidIssuer:
                        case ErrorCode.InvalidAzureCredentials:
                        case ErrorCode.InvalidTokenAudience:
                        case ErrorCode.KmsPushPayloadExpired:
                        case ErrorCode.IncorrectPassPhrase:
                        case ErrorCode.UserAuthValuesMissing:
                        case ErrorCode.MissingAzureCredentials:
                        case ErrorCode.AuthenticationTokenExpired:
                            title = AppStrings.ServerError;
                            error = AppStrings.ServerErrorWithErrorCode;
                            break;
                    }
                }

                Log.Information("Error Code: {StatusCode}, Content: {Content}, Stacktrace: {StackTrace}",
                    rex.StatusCode, rex.Content, rex.StackTrace);
                await DisplayAlert(title, Utils.FormatError(error, code));
            }
            catch (Exception ex)
            {
                // When parsing fails, the alert uses whatever title, message and code had been set
                // before the failure, so a partly decoded code can still appear.
                Log.Error(ex, "{Stacktrace}", ex.StackTrace);
                await DisplayAlert(title, Utils.FormatError(error, code));
            }
        }
        #endregion
    }
}
