/*
 * Result codes for PIN decoding, pass phrase checks and unencrypted enrollment package validation.
 */
namespace IXVEVO.SureAdmin.Core
{
    public enum PinDecodeStatus
    {
        /// <summary>
        /// Without explicit values Success is 0, the default of an unset PinDecodeStatus.
        /// </summary>
        Success,
        InvalidPackage,
        InvalidKeyIdHash,
        NoMatchingKey,
        QRCodeTampered,
        QRCodeTamperedOrInvalidPassPhrase,
        Valid,
        InvalidPinLength,
        ChecksumMissmatch,
        InvalidQr,
        QrMissingEncryption,
        InvalidVersionOrPayload,
        PassPhraseRequired,
        InvalidPassPhrase,
    }
    public enum ValidatePassPhraseStatus
    {
        /// <summary>
        /// Valid is 0 here, so an unset status reads as Valid.
        /// </summary>
        Valid,
        Invalid,
        InvalidOrTampered,
        InvalidQr,
    }
    public enum UnEncryptedEnrollmentStatus
    {
        Valid,
        InvalidQRCode,
        QRCodeTampered,
        Error,
        InvalidEncryption,
    }
}
