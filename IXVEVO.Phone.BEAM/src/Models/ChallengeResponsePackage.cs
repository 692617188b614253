using IXVEVO.SureAdmin.Core.Models;

namespace IXVEVO.Phone.BEAM.Models
{
    /// <summary>
    /// The challenge-response package the app reads from a QR code.
    /// </summary>
    public class ChallengeResponsePackage : BaseChallengeResponsePackage
    {
    }
}
