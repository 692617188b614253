using IXVEVO.SureAdmin.Core.Models;

namespace IXVEVO.Phone.BEAM.Interfaces
{
    /// <summary>
    /// Packages are stored by key id; key name is a separate attribute, checked through its own
    /// lookup.
    /// </summary>
    public interface IKeyStoreService
    {    
        // Get an item
        EnrollmentPackage Get(string keyId);
        
        // Remove a key
        bool Remove(string keyId);
        
        // Set a key 
        void Set(string keyId, EnrollmentPackage package);    

        // Indicate if the key store contains the key
        bool ContainsKey(string keyId);

        //Indicate if the key store contains a key with a given key name
        bool ContainsKeyWithKeyName(string keyName);

        // Gets all the keys in the store
        IReadOnlyDictionary<string, EnrollmentPackage> Keys { get; }
    }
}
