using System.Net.Http.Headers;
using System.Text;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Models;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Refit;

namespace IXVEVO.Phone.BEAM.Services;

/// <summary>
/// Asks the key server named by a challenge for its unlock PIN, signed in with the challenge's
/// scopes.
/// </summary>
public class KeyManagementService : IKeyManagementService
{
    private IPublicClientApplication PublicClientApplication { get; }
    private IKeyManagementFunctions KeyManagementFunctions { get; set; }

    public KeyManagementService(IPublicClientApplication publicClientApplication)
    {
        PublicClientApplication = publicClientApplication;
    }

    /// <inheritdoc />
    public async Task Login(string kmsApiUrl, string[] scopes)
    {
        var result = await PublicClientApplication.AcquireTokenInteractive(scopes).ExecuteAsync();
        var httpClient = new HttpClient { BaseAddress = new Uri(kmsApiUrl) };
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
        KeyManagementFunctions = RestService.For<IKeyManagementFunctions>(httpClient);
    }

    /// <inheritdoc />
    public Task<string> GetUnlockPin(ChallengeResponsePackage package)
    {
        var payload = new StringContent(JsonConvert.SerializeObject(package), Encoding.UTF8, "application/json");
        return KeyManagementFunctions.GetUnlockPin(payload);
    }

    /// <inheritdoc />
    public async Task Logout()
    {
        KeyManagementFunctions = null;
        foreach (var account in await PublicClientApplication.GetAccountsAsync())
        {
            await PublicClientApplication.RemoveAsync(account);
        }
    }
}
