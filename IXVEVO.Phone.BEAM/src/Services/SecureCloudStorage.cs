/*
 * Stores text under a key in MAUI SecureStorage and reads it back as JSON with any "$type" field
 * removed. Each read first moves a value found under the same key in Preferences into secure
 * storage and deletes it there. Both methods block on SecureStorage and return tasks that are
 * already complete.
 */
using IXVEVO.Phone.BEAM.Interfaces;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Phone.BEAM.Services;

/// <inheritdoc />
public class SecureCloudStorage : ISecureCloudStorage
{
    /// <inheritdoc />
    public Task SetAsync(string key, string text)
    {
        SecureStorage.Default.SetAsync(key, text).GetAwaiter().GetResult();

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task<string> GetAsync(string key)
    {
        if (key == null)
        {
            // A null key returns this fixed message instead of a stored value.
            return Task.FromResult("Key doesn't exist.");
        }

        MoveEnrollmentKeyFromPreferencesToSecureStorage(key);

        // A missing entry becomes an empty string, which skips parsing. Non-empty text must be a
        // JSON object, or JObject.Parse throws.
        string text = SecureStorage.Default.GetAsync(key).GetAwaiter().GetResult() ?? string.Empty;

        if (!string.IsNullOrEmpty(text))
        {
            text = RemoveTypeFieldFromJson(text);
        }

        return Task.FromResult(text);
    }

    private void MoveEnrollmentKeyFromPreferencesToSecureStorage(string key)
    {
        var enrollmentKey = Preferences.Default.Get(key, string.Empty);

        if (!string.IsNullOrEmpty(enrollmentKey))
        {
            enrollmentKey = RemoveTypeFieldFromJson(enrollmentKey);

            this.SetAsync(key, enrollmentKey);

            Preferences.Default.Remove(key);
        }
    }

    private string RemoveTypeFieldFromJson(string enrollmentKey)
    {
        JObject inputJson = JObject.Parse(enrollmentKey);

        if (inputJson.ContainsKey("$type"))
        {
            inputJson.Remove("$type");
        }

        return inputJson.ToString(Newtonsoft.Json.Formatting.Indented);
    }
}
