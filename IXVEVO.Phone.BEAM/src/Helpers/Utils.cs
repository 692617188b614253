/*
 * Shared helpers: a network check, a retry limiter that warns through the dialog and toast
 * services, error-code formatting, and converters that turn EnrollmentPackage fields into
 * localized display strings. Unparsable, unset or missing values fall back to fixed strings such
 * as Never, Disabled or No.
 */
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Resources.AppStrings;
using IXVEVO.SureAdmin.Core;
using IXVEVO.SureAdmin.Core.Models;
using Microsoft.Maui.Networking;

namespace IXVEVO.Phone.BEAM.Helpers
{
    public static class Utils
    {
        //Returns true if Network is accessbile
        public static bool HasNetworkAccess => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// returns false and shows an alert if the retryCount has reached the max retry count, else calls LongAlert with remaining attempts when few are left and returns true
        /// </summary>
    public static async Task<bool> CanRetryAgain(int retryCount, string alertTitle, string alertMessage, string toastMessage, IPageDialogService pageDialogService, IToastMessage toastMessageService)
        {
            // At or past the limit the user gets an alert and no retry. Only the last two attempts
            // below it toast a warning: with a limit of M, counts M-2 and M-1 report 2 and 1
            // remaining.
            if (retryCount >= AppConstants.MaxPassPhraseRetryCount)
            {
                await pageDialogService.DisplayAlertAsync(alertTitle, alertMessage, Strings.Ok);
                return false;
            }
            else if (retryCount > AppConstants.MaxPassPhraseRetryCount - 3)
            {
                toastMessageService.LongAlert(string.Format(toastMessage, (AppConstants.MaxPassPhraseRetryCount - retryCount)));
            }
            return true;
        }
        public static string FormatError(string error, ErrorCode errorCode)
        {
            // error is a format string whose {0} receives the enum's numeric value.
            return string.Format(error, (int)errorCode);
        }

        public static string GetEnrollmentPackageKeyExpString(EnrollmentPackage package)
        {
            string result = Strings.Never;
            
            try
            {
                long keyExp;
                // KeyExp is read as Unix seconds, and unparsable, zero or negative values keep
                // Never; for example, "86400" becomes 1970-01-02 00:00 UTC, shown in local time.
                if (long.TryParse(package.KeyExp, out keyExp) && keyExp > 0)
                {
                    var dateTimeOffset = DateTimeOffset.FromUnixTimeSeconds(keyExp);
                    result = dateTimeOffset.DateTime.ToLocalTime().ToString();
                }

                return result;
            }
            catch (Exception)
            {
                // Values outside DateTimeOffset's range, or a null package, also yield Never.
                return result;
            }
        }

        public static string GetEnrollmentPackageCloudBackup(EnrollmentPackage package)
        {
            // Only the exact string "1" counts as on, and null or any other value reads as off;
            // the next two methods follow the same rule.
            return package.KeyBkupEn == "1" ? Strings.Enabled : Strings.Disabled; 
        }

        public static string GetEnrollmentPackageCanModifyCloudBackupSetting(EnrollmentPackage package)
        {
            return package.CanModKeyBkup == "1" ? Strings.Yes : Strings.No;
        }
       
        public static string GetEnrollmentPackageCanExportKeys (EnrollmentPackage package)
        {
            return package.CanExport == "1" ? Strings.Yes : Strings.No;
        }

        public static string GetEnrollmentPackageIsKeyBackedUpString(EnrollmentPackage package)
        {
            return package.IsKeyBackedUp ? Strings.KeyBackedUp : Strings.KeyNotBackedUp;
        }
        public static string GetEnrollmentPackageLastAccessedString(EnrollmentPackage package)
        {
            return package.LastAccessed.HasValue ? package.LastAccessed.Value.ToLocalTime().ToString() : Strings.Never;
        }
    }
}
