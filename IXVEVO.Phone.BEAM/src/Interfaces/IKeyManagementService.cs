/*
 * Signs in to a key management API, requests unlock PINs for challenge-response packages, and
 * signs out.
 */
using IXVEVO.Phone.BEAM.Models;

namespace IXVEVO.Phone.BEAM.Interfaces
{
    public interface IKeyManagementService
    {
        Task Login(string kmsApiUrl, string[] scopes);

        Task<string> GetUnlockPin(ChallengeResponsePackage package);

        Task Logout();
    }
}
