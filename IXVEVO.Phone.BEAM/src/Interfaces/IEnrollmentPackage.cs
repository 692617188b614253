/*
 * Read-only display strings for an enrollment package, marked JsonIgnore so Newtonsoft.Json
 * neither writes nor reads them during serialization.
 */
using IXVEVO.Phone.BEAM.Resources.AppStrings;
using IXVEVO.SureAdmin.Core;
using Newtonsoft.Json;

namespace IXVEVO.Phone.BEAM.Interfaces
{
    interface IEnrollmentPackage
    {
        [JsonIgnore]
        string KeyExpString { get;}
       
        [JsonIgnore]
        string CloudBackup { get; }

        [JsonIgnore]
        string CanModifyCloudBackupSetting { get; }

        [JsonIgnore]
        string CanExportKeys { get; }

        [JsonIgnore]
        string IsKeyBackedUpString {  get; }

        [JsonIgnore]
        string LastAccessedString { get; }

    }
}
