/*
 * Asynchronous string storage by key, where GetAsync may return null.
 */
using Android.Content;
using Microsoft.Maui.Storage;

namespace IXVEVO.Phone.BEAM.Interfaces
{
    public interface ISecureCloudStorage
    {
        Task SetAsync(string key, string text);
        Task<string?> GetAsync(string key);  
    }
}
