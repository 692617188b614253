/*
 * Directory sign-in that returns an access token, user and group lookups made with that token, and
 * sign-out.
 */
using IXVEVO.SureAdmin.Core.Models;
using Microsoft.Identity.Client;

namespace IXVEVO.Phone.BEAM.Interfaces
{
    public interface IAzureADService
    {
        Task<string> Login(string[] scopes);
        Task<AzureADUser> GetAzureADUser(string accessToken);
        Task<AzureADUserGroups> GetAzureADUserGroups(AzureADUser user, string accessToken);
        Task Logout();
    }
}
