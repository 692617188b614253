/*
 * Adds read-only display texts to the shared enrollment package so pages can bind to them. Each
 * text is computed from the package's current values on every read, mostly through Utils.
 */
using IXVEVO.Phone.BEAM.Helpers;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.SureAdmin.Core.Models;
using Newtonsoft.Json;
using Strings = IXVEVO.Phone.BEAM.Resources.AppStrings.Strings;

namespace IXVEVO.Phone.BEAM.Models
{
    /// <summary>
    /// The enrollment package the app stores and shows; the display texts come from Utils.
    /// </summary>
    public class CentralEnrollmentPackage : BaseCentralEnrollmentPackage, IEnrollmentPackage
    {
        /// <summary>
        /// JsonIgnore keeps these computed texts out of the JSON that the key store writes, so
        /// reloading a package recomputes them.
        /// </summary>
        [JsonIgnore]
        public string KeyExpString => Utils.GetEnrollmentPackageKeyExpString(this);

        [JsonIgnore]
        public string CloudBackup => Utils.GetEnrollmentPackageCloudBackup(this);

        [JsonIgnore]
        public string CanModifyCloudBackupSetting => Utils.GetEnrollmentPackageCanModifyCloudBackupSetting(this);

        [JsonIgnore]
        public string CanExportKeys => Utils.GetEnrollmentPackageCanExportKeys(this);

        [JsonIgnore]
        public string IsKeyBackedUpString => Utils.GetEnrollmentPackageIsKeyBackedUpString(this);

        [JsonIgnore]
        public string LastAccessedString => Utils.GetEnrollmentPackageLastAccessedString(this);

        /// <summary>
        /// Gives the enum member name as it stands, not a localized text. Subclasses that override
        /// KeyImportChannel change this text too.
        /// </summary>
        [JsonIgnore]
        public string KeyImportChannelString => KeyImportChannel.ToString();

        [JsonIgnore]
        public string AADRevocationEnabled => IsAzureAuthenticationRequired ? Strings.Enabled : Strings.Disabled;
    }
}
