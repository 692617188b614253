/*
 * Gets a URI's response as T, optionally through a caller-prepared request.
 */
using System.Net.Http.Json;
using Newtonsoft.Json;

namespace IXVEVO.Phone.BEAM.Interfaces
{
    public interface IHttpService
    {
        Task<T> Get<T>(string requestUri, HttpRequestMessage httpRequestMessage = null);
    }
}
