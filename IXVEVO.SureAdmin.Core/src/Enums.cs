/*
 * Enumerations classifying key algorithms, package types and the channel through which a key is
 * imported.
 */
namespace IXVEVO.SureAdmin.Core
{
    public enum KeyAlgoType
    {
        /// <summary>
        /// These members have no explicit values, so UnencryptedPrimes is 0 and the default;
        /// inserting a member shifts the numbers of all later ones.
        /// </summary>
        UnencryptedPrimes,
        DER,
        SEED,
        EncryptedPrimes,
        PrimesWithTamperProof,
        EncryptedPrimesWithTamperProof,
        PrimesWithTamperProofAndHighIteration,
        EncryptedPrimesWithTamperProofAndHighIteration,
        PrimesWithHighIteration,
        Invalid,
        NotApplicable,
    }

    public enum PackageType
    {
        /// <summary>
        /// Explicit values 0 to 9 keep each package type's number fixed regardless of declaration
        /// order; Invalid is the default.
        /// </summary>
        Invalid                 = 0x0,
        SelfEnrollment          = 0x1,
        CentralEnrollment       = 0x2,
        ChallengeResponse       = 0x3,
        OneTimeUseEnrollment    = 0x4,
        SigningKey              = 0x5,
        EndorsementKey          = 0x6,
        ThresholdKey            = 0x7,
        SupervisorKey           = 0x8,
        TenantKey               = 0x9,
    }

    /// <summary>
    /// The key retrieval channel
    /// </summary>
    public enum KeyImportChannel
    {
        QRRead,
        Email,
        None,
    }
}
