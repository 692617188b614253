namespace IXVEVO.SureAdmin.Core.Models
{
    /// <summary>
    /// The package properties whose changes are announced; each member is named after its
    /// property, and that name is what PropertyChanged carries.
    /// </summary>
    public enum PackageValueTypes
    {
        AADRevocation,
        ADGroup,
        CanExport,
        CanModKeyBkup,
        EPin,
        IsAzureAuthenticationRequired,
        IsKeyBackedUp,
        IsKeyStoredInKms,
        IsPassPhraseRequired,
        IsValid,
        KeyAlgo,
        KeyAlgoType,
        KeyBkupEn,
        KeyEnrollmentData,
        KeyExp,
        KmsApiUrl,
        LastAccessed,
        Model,
        Passphrase,
        PvtKey,
        Scopes,
        SerNum,
        Usage,
        Uuid,
        Version,
    }
}
