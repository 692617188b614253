using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Models;
using IXVEVO.SureAdmin.Core.Models;
using Newtonsoft.Json;

namespace IXVEVO.Phone.BEAM.Services;

/// <summary>
/// Keeps every enrolled package in one JSON object (key id to package) under one secure storage
/// key; each change writes the whole object.
/// </summary>
public class KeyStoreService : IKeyStoreService
{
    private const string StorageKey = "EnrollmentPackages";

    private ISecureCloudStorage SecureCloudStorage { get; }

    public KeyStoreService(ISecureCloudStorage secureCloudStorage)
    {
        SecureCloudStorage = secureCloudStorage;
    }

    /// <inheritdoc />
    public IReadOnlyDictionary<string, EnrollmentPackage> Keys => Load();

    /// <inheritdoc />
    public EnrollmentPackage Get(string keyId)
    {
        return keyId is not null && Load().TryGetValue(keyId, out var package) ? package : null;
    }

    /// <inheritdoc />
    public bool Remove(string keyId)
    {
        var packages = Load();
        if (keyId is null || !packages.Remove(keyId))
        {
            return false;
        }

        Save(packages);
        return true;
    }

    /// <summary>
    /// A package stored for the first time gets the current time as its import date.
    /// </summary>
    public void Set(string keyId, EnrollmentPackage package)
    {
        if (package.ImportDate == 0)
        {
            package.ImportDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        var packages = Load();
        packages[keyId] = package;
        Save(packages);
    }

    /// <inheritdoc />
    public bool ContainsKey(string keyId)
    {
        return Get(keyId) is not null;
    }

    /// <inheritdoc />
    public bool ContainsKeyWithKeyName(string keyName)
    {
        return Load().Values.Any(package => string.Equals(package.KeyName, keyName, StringComparison.Ordinal));
    }

    /// <summary>
    /// Every stored package is read back as a CentralEnrollmentPackage.
    /// </summary>
    private Dictionary<string, EnrollmentPackage> Load()
    {
        string text = SecureCloudStorage.GetAsync(StorageKey).GetAwaiter().GetResult();
        return string.IsNullOrEmpty(text)
            ? new Dictionary<string, EnrollmentPackage>()
            : JsonConvert.DeserializeObject<Dictionary<string, CentralEnrollmentPackage>>(text).ToDictionary(k => k.Key, k => (EnrollmentPackage)k.Value);
    }

    private void Save(Dictionary<string, EnrollmentPackage> packages)
    {
        SecureCloudStorage.SetAsync(StorageKey, JsonConvert.SerializeObject(packages)).GetAwaiter().GetResult();
    }
}
