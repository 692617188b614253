using System.Net.Http.Headers;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.SureAdmin.Core;
using IXVEVO.SureAdmin.Core.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Identity.Client;

namespace IXVEVO.Phone.BEAM.Services;

/// <summary>
/// Signs the user in to the directory (MSAL, in the browser) and reads the user and the groups
/// the user belongs to from Microsoft Graph, or from the address the Graph:EndPoint setting
/// names.
/// </summary>
public class AzureADService : IAzureADService
{
    private IPublicClientApplication PublicClientApplication { get; }
    private IHttpService HttpService { get; }
    private string GraphEndPoint { get; }

    public AzureADService(IPublicClientApplication publicClientApplication, IHttpService httpService, IConfiguration configuration)
    {
        PublicClientApplication = publicClientApplication;
        HttpService = httpService;
        GraphEndPoint = configuration["Graph:EndPoint"] ?? Constants.MicrosoftGraphAPIEndPoint;
    }

    /// <inheritdoc />
    public async Task<string> Login(string[] scopes)
    {
        var result = await PublicClientApplication.AcquireTokenInteractive(scopes).ExecuteAsync();
        return result?.AccessToken;
    }

    /// <inheritdoc />
    public Task<AzureADUser> GetAzureADUser(string accessToken)
    {
        return GetFromGraph<AzureADUser>("/me", accessToken);
    }

    /// <inheritdoc />
    public Task<AzureADUserGroups> GetAzureADUserGroups(AzureADUser user, string accessToken)
    {
        return GetFromGraph<AzureADUserGroups>("/me/memberOf", accessToken);
    }

    /// <summary>
    /// Forgets every signed-in account, so the next Login asks again.
    /// </summary>
    public async Task Logout()
    {
        foreach (var account in await PublicClientApplication.GetAccountsAsync())
        {
            await PublicClientApplication.RemoveAsync(account);
        }
    }

    private Task<T> GetFromGraph<T>(string path, string accessToken)
    {
        var request = new HttpRequestMessage();
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return HttpService.Get<T>(GraphEndPoint + path, request);
    }
}
