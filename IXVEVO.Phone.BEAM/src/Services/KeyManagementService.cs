using System.Net.Http.Headers;
using System.Text;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Models;
using Newtonsoft.Json;
using Refit;

namespace IXVEVO.Phone.BEAM.Services;

/// <summary>
/// Asks the key server named by a challenge for its unlock PIN, signed in (through the app's
/// directory sign-in) with the challenge's scopes.
/// </summary>
public class KeyManagementService : IKeyManagementService
{
    private IAzureADService AzureADService { get; }
    private IKeyManagementFunctions KeyManagementFunctions { get; set; }

    public KeyManagementService(IAzureADService azureADService)
    {
        AzureADService = azureADService;
    }

    /// <inheritdoc />
    public async Task Login(string kmsApiUrl, string[] scopes)
    {
        string accessToken = await AzureADService.Login(scopes);
        var httpClient = new HttpClient { BaseAddress = new Uri(kmsApiUrl) };
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        KeyManagementFunctions = RestService.For<IKeyManagementFunctions>(httpClient);
    }

    /// <inheritdoc />
    public Task<string> GetUnlockPin(ChallengeResponsePackage package)
    {
        var payload = new StringContent(JsonConvert.SerializeObject(package), Encoding.UTF8, "application/json");
        return KeyManagementFunctions.GetUnlockPin(payload);
    }

    /// <inheritdoc />
    public Task Logout()
    {
        KeyManagementFunctions = null;
        return AzureADService.Logout();
    }
}
