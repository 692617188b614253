using IXVEVO.SureAdmin.Core;
using Newtonsoft.Json;

namespace IXVEVO.Phone.BEAM.Models
{
    /// <summary>
    /// A one-time-use package: it unlocks once and is never stored on the device.
    /// </summary>
    public class OneTimeUseEnrollmentPackage : CentralEnrollmentPackage
    {
        [JsonIgnore]
        public override KeyImportChannel KeyImportChannel => KeyImportChannel.None;

        [JsonIgnore]
        public override bool CanSaveKeyOnDevice => false;
    }
}
