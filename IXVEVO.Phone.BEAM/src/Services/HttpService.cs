/*
 * Sends a GET through one shared HttpClient and deserializes a successful JSON body into T.
 */
using IXVEVO.Phone.BEAM.Interfaces;
using Newtonsoft.Json;

namespace IXVEVO.Phone.BEAM.Services;

/// <summary>
/// Gets JSON over HTTP; an unsuccessful answer gives the type's default (null).
/// </summary>
public class HttpService : IHttpService
{
    /// <summary>
    /// Static, so every call reuses one client and its connections.
    /// </summary>
    private static readonly HttpClient HttpClient = new();

    /// <inheritdoc />
    public async Task<T> Get<T>(string requestUri, HttpRequestMessage httpRequestMessage = null)
    {
        // A caller's message keeps its headers, but its method and URI are always overwritten
        // here.
        var request = httpRequestMessage ?? new HttpRequestMessage();
        request.Method = HttpMethod.Get;
        request.RequestUri = new Uri(requestUri);

        using var response = await HttpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            // Any non-success status gives default(T) instead of an exception.
            return default;
        }

        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
    }
}
