/*
 * Refit API that posts a payload to /GetUnlockPIN and returns a string.
 */
using Refit;

namespace IXVEVO.Phone.BEAM.Interfaces
{
    public interface IKeyManagementFunctions
    {
        [Post("/GetUnlockPIN")]
        Task<string> GetUnlockPin([Body] StringContent payload);
    }
}
