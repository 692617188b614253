using BarcodeScanner.Mobile;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using IXVEVO.Phone.BEAM.Helpers;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Models;
using AppStrings = IXVEVO.Phone.BEAM.Resources.AppStrings.Strings;
using IXVEVO.SureAdmin.Core;
using IXVEVO.SureAdmin.Core.Interfaces;
using IXVEVO.SureAdmin.Core.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Phone.BEAM.ViewModels
{
    public partial class QRCodeViewModel : ViewModelBase
    {
        private IQrCodeScanningService ScanningService { get; }

        private ISerializerService SerializerService { get; }

        /// <summary>
        /// Gets the results from the scanning process.
        /// </summary>
        [ObservableProperty]
        private string? barcodeResult;

        /// <summary>
        /// Gets a value indicating whether the flashlight is on or not.
        /// </summary>
        [ObservableProperty]
        private bool isFlashOn;

        /// <summary>
        /// Gets the action that is executed when a barcode is detected.
        /// </summary>
        [ObservableProperty]
        private RelayCommand<OnDetectedEventArg>? onDetectedCommand;

        /// <summary>
        /// Backing field for Status. The setter compares ordinally and raises PropertyChanged only
        /// when the text actually changes, so setting the same status again does not refresh
        /// bindings.
        /// </summary>
        private string _status;
        public string Status
        {
            get => _status;
            set
            {
                if (string.Equals(_status, value, System.StringComparison.Ordinal))
                    return;

                _status = value;

                OnPropertyChanged(nameof(Status));
            }
        }
        private string _qrCodePageTopText;
        public string QrCodePageTopText
        {
            get => _qrCodePageTopText;
            set
            {
                // Same rule as Status: an ordinal comparison means a value that differs only in
                // case still counts as a change and notifies.
                if (string.Equals(_qrCodePageTopText, value, System.StringComparison.Ordinal))
                    return;

                _qrCodePageTopText = value;

                OnPropertyChanged(nameof(QrCodePageTopText));
            }
        }

        public QRCodeViewModel(
             INavigationService navigationService,

             IPageDialogService pageDialogService,

             IQrCodeScanningService scanningService,
             ISerializerService serializerService
            ) : base(navigationService, pageDialogService)
        {
            QrCodePageTopText = AppStrings.ScanQRCodeHelpText;
            SerializerService = serializerService;
            ScanningService = scanningService;

            IsFlashOn = false;
            // The scanner view calls this command once per detection. ScanQRCode does not guard
            // against being re-entered while a previous scan is still running.
            OnDetectedCommand = new RelayCommand<OnDetectedEventArg>(ScanQRCode);

        }

        /// <summary>
        /// Analyzes the scanned barcode and follow u,p with the navigation.
        /// </summary>
        /// <param name="arg">The argument returned from the scanner.</param>
        /// <returns>A task object.</returns>
        public async void ScanQRCode(OnDetectedEventArg arg)
        {
            // Everything runs inside try because async void gives the caller no task to observe.
            // Any exception, including an empty result list at index 0, ends in the
            // invalid-payload alert instead of escaping.
            try
            {
                IsBusy = true;

                Status = AppStrings.ScanningStatus;
                // Only the first detected result is read. Any further codes in the same frame are
                // ignored.
                BarcodeResult = arg.BarcodeResults[0].DisplayValue;
                Log.Logger.Debug("QR Code Payload: {BarcodeResult}", BarcodeResult);
                // An empty payload returns without an alert. The finally block still clears Status
                // and IsBusy.
                if (string.IsNullOrEmpty(BarcodeResult))
                {
                    Log.Logger.Error("QR Code Payload is empty. User might have cancelled the scan.");
                    return;
                }

                Package? qrCodePackage = await Deserialize(BarcodeResult);

                // A null package ends the scan here without navigating.
                if (qrCodePackage is null)
                {
                    return;
                }

                // We expect QR scans to be center enrollment or challenge codes
                await NavigateTo(qrCodePackage);

            }

            catch (System.Exception ex)
            {
                Log.Logger.Error("QR Code Payload invalid.");
                Log.Logger.Error(ex, "{Stacktrace}", ex.StackTrace);
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRCode, Utils.FormatError(AppStrings.InvalidQRImageMessage, ErrorCode.Invalid_QRCodePayload), AppStrings.Ok);

            }
            finally
            {
                // Runs on every path, including the early returns, so the busy overlay and status
                // text never stay on screen after a scan.
                Status = string.Empty;
                IsBusy = false;
            }
        }

        /// <summary>
        /// Navigates back to the main page.
        /// </summary>
        [RelayCommand]
        async void Cancel()
        {
            await NavigationService.GoBackToRoot();
        }

        /// <summary>
        /// Turns the flash ON if was OFF and vice versa.
        /// </summary>
        /// <returns>A task object.</returns>
        [RelayCommand]
        async Task TorchOnOff()
        {

            // The permission check comes before the toggle, so IsFlashOn is left unchanged when
            // access is denied or the check fails.
            if (!await HasFlashlightAccess())
                return;

            // The flag is flipped first and then decides which hardware call follows, so the call
            // always matches the new state.
            IsFlashOn = !IsFlashOn;

            if (IsFlashOn)
            {
                await Flashlight.Default.TurnOnAsync();
            }
            else
            {
                await Flashlight.Default.TurnOffAsync();
            }
        }

        /// <summary>
        /// The whole package is logged only at Debug level, while Information gets just KeyName.
        /// The invalid-code alert is shown when the package is null or IsValid is false, and null is
        /// returned so that nothing is routed.
        /// </summary>
        private async Task<Package?> Deserialize(string qrCodePayload)
        {
            Package package = SerializerService.Deserialize(qrCodePayload);
            Log.Logger.Debug("Deserialized Package: {@Package} ", package);
            Log.Logger.Information("Deserialized Package: {KeyName} ", package?.KeyName);

            if (package is null || !package.IsValid)
            {
                Log.Logger.Debug("Deserialized Package: {@Package} ", package);
                Log.Logger.Error("QR Code Payload: {KeyName} ", package?.KeyName);
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRCode, Utils.FormatError(AppStrings.InvalidQRCodeMessageWithErrorCode, ErrorCode.Invalid_QRCodePackage), AppStrings.Ok);
                return null;
            }

            return package;
        }

        private async Task NavigateTo(Package package)
        {
            var pageName = string.Empty;
            var parameters = new Dictionary<string, object>();

            // Self-enrollment codes are rejected with an alert and never navigate. Only
            // central-enrollment and challenge-response packages are routed, each under its own
            // parameter key.
            if (package is SelfEnrollmentPackage)
            {
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, AppStrings.InvalidQRImageMessage, AppStrings.Ok);
                // We dont expect to scan a Self enrollment code also we need not route. No need to route this to enroll page.
                return;
            }
            else if (package is CentralEnrollmentPackage)
            {
                pageName = "EnrollmentPage";
                parameters.Add("EnrollmentPackage", package!);
            }
            else if (package is ChallengeResponsePackage)
            {
                pageName = "ChallengeResponsePage";
                parameters.Add("ChallengeResponsePackage", package!);
            }


            await NavigationService.NavigateToAsync(pageName, parameters);


        }


        public async Task OnNavigatedTo(QRCodeBitmap? qrCodeBitmap)
        {
            try
            {
                // With no bitmap supplied nothing is processed. The finally block still clears
                // IsBusy so the page is usable.
                if (qrCodeBitmap is not null)
                {
                    await ProcessQRCodeImage(qrCodeBitmap);
                }
            }
            finally
            {
                IsBusy = false;
            }

        }
        private async Task ProcessQRCodeImage(QRCodeBitmap? qrCodeBitmap)
        {
            try
            {

                IsBusy = true;
                Status = AppStrings.ProcessingQRCodeIamge;
                // Rejects the image before scanning when it is missing, its data is zero-length,
                // or either dimension is zero. This case gets its own Invalid_QRCodeImage error
                // code.
                if (qrCodeBitmap is null || qrCodeBitmap.Bitmap?.Length == 0 || qrCodeBitmap.Width == 0 || qrCodeBitmap.Height == 0)
                {
                    Log.Logger.Error("The QR Code image supplied is invalid");
                    await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, Utils.FormatError(AppStrings.InvalidQRImageMessage, ErrorCode.Invalid_QRCodeImage), AppStrings.Ok);
                    return;
                }

                Status = AppStrings.ReadingQRCode;
                string payload = ScanningService.ScanBitmap(qrCodeBitmap);

                // A null or empty result from the scanner means no code was found in the image. It
                // is reported as Invalid_QRCode, which is distinct from a bad payload.
                if (string.IsNullOrEmpty(payload))
                {
                    Log.Logger.Error("The QR Code image supplied is invalid");
                    await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, Utils.FormatError(AppStrings.InvalidQRImageMessage, ErrorCode.Invalid_QRCode), AppStrings.Ok);
                    return;
                }

                var qrCodePackage = await Deserialize(payload);

                // A null package has already been reported and is not routed.
                if (qrCodePackage is null)
                {
                    return;
                }

                // We expect QR scans to be center enrollment or challenge codes
                await NavigateTo(qrCodePackage!);


            }
            catch (System.Exception ex)
            {
                // Failures after scanning, such as deserialization or navigation, are reported
                // with Invalid_QRCodePayload.
                Log.Logger.Error(ex, "QR Code Payload invalid. {StackTrace}", ex.StackTrace);
                await PageDialogService.DisplayAlertAsync(AppStrings.InvalidQRImage, Utils.FormatError(AppStrings.InvalidQRImageMessage, ErrorCode.Invalid_QRCodePayload), AppStrings.Ok);
            }
            finally
            {
                IsBusy = false;
                Status = string.Empty;
            }

        }

        /// <summary>
        /// Check to make sure that the user has given the app sufficient rights to use the hardware.
        /// </summary>
        /// <returns>Returns whether the user has given the authorization to use the camera.</returns>
        private async Task<bool> HasFlashlightAccess()
        {
            try
            {
                var status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.Flashlight>();

                // The permission is requested only when it is not already granted, so a granted
                // permission never triggers a prompt.
                if (status != PermissionStatus.Granted)
                {
                    Microsoft.Maui.ApplicationModel.Permissions.ShouldShowRationale<Microsoft.Maui.ApplicationModel.Permissions.Flashlight>();

                    status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.Flashlight>();
                }

                // A denial from the request shows an alert and yields false. Any exception during
                // the check also yields false.
                if (status != PermissionStatus.Granted)
                {
                    await PageDialogService.DisplayAlertAsync("Flashlight access required", "Flashlight access required", AppStrings.Ok);
                }

                return status == PermissionStatus.Granted;
            }
            catch (System.Exception)
            {
                // Something went wrong
                return false;
            }
        }
    }
}
