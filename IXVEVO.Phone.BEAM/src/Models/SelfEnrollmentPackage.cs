using IXVEVO.SureAdmin.Core;
using Newtonsoft.Json;

namespace IXVEVO.Phone.BEAM.Models
{
    /// <summary>
    /// A self-enrollment package; its key is read from a QR code.
    /// </summary>
    public class SelfEnrollmentPackage : CentralEnrollmentPackage
    {
        [JsonIgnore]
        public override KeyImportChannel KeyImportChannel => KeyImportChannel.QRRead;
    }
}
