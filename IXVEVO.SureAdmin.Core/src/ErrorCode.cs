namespace IXVEVO.SureAdmin.Core
{
    /// <summary>
    /// The common set of errors
    /// </summary>
    public enum ErrorCode
    {
        // Enrollment Error Offset should begin at 0
        /// <summary> 
        /// a general error
        /// </summary>
        GeneralError = 0x0000,                              // a general error

        /// <summary> 
        /// Attempt to retrieve a non existent enrollment key from the storage table
        /// </summary>
        KmsEntityNotFound,

        // QR Code specific errors, delta offset from Enrollment Error Offset
        /// <summary>
        /// QR code misc error
        /// </summary>
        QRCodeUnknownError = 0x0064,                        // misc code error

        /// <summary>
        /// Errors occured during deserialization, such as invalid json or params or wrong client type
        /// </summary>
        QRCodeDeserialization,                              // deserialization error - invalid json or params or wrong client type

        /// <summary> 
        /// None or an invalid image type was found in the payload
        /// </summary>
        QRCodeInvalidImage,                                 // none or invalid image type found in payload

        /// <summary>
        /// None of the Qrcode payload was found in the request
        /// </summary>
        QRCodeNoPayload,                                    // none of the Qrcode payload was found in the request

        /// <summary> 
        /// The provided Qrcode payload does not contain required fields or has invalid data
        /// </summary>
        QRCodeInvalid,                                      // qrcode does not contain required fields or has invalid data

        /// <summary> 
        /// Incoming invalid KeyIdHash
        /// </summary>
        QRCodeInvalidKeyIdHash,

        /// <summary>
        /// Enrollment payload was tampered with
        /// </summary>
        RequestTampered,                                    // hashes don't match

        /// <summary>
        /// Decryption failed due to tamper or wrong pass phrase
        /// </summary>
        QRCodeTamperedOrInvalidPassPhrase,
             
        /// <summary>
        /// Unauthorized
        /// </summary>
        QRCodeUnAuthorized,

        // OneTimeKey specific errors
        /// <summary> 
        /// delta offset from Enrollment Error Offset
        /// </summary>
        OneTimeKeyError = 0x00c8,

        /// <summary>
        /// Privileged account has no user groups
        /// </summary>
        OneTimeKeyNoUserGroups,                             // privileged account has no user groups

        /// <summary>
        /// Current logged in user groups does not have privilege to create one time key recovery image
        /// </summary>
        OneTimeKeyInvalidUserGroup = 0x00cb,                // current logged in user groups does not have privilege to create one time key recovery image

        /// <summary> 
        /// Onetime QRcode request payload may have invalid JSON or may not have the required keys, e.g. ClientType etc
        /// </summary>
        OneTimeKeyInvalidQRpayload = 0x00ce,                // Onetime QRcode request payload may have invalid JSON or may not have the required keys, e.g. ClientType etc

        // AzureAD specific errors
        /// <summary>
        /// delta offset from Enrollment Error Offset
        /// </summary>
        AzureADUnknownError = 0x012C,                       // AAD Error offset

        /// <summary>
        /// The user's tenant does not match an allowed tenant identifier
        /// </summary>
        AzureADInvalidDomain,                               // Invalid domain - Invalid tenant offline access authorization

        /// <summary>
        /// Unable to retrieve current logged in user's session access token
        /// </summary>
        AzureADAccessToken,                                 // Unable to retrieve current logged in user's session access token

        /// <summary>
        /// Unable to retrieve user profile
        /// </summary>
        AzureADUserProfile,                                 // Unable to retrieve user profile

        /// <summary>
        /// The authenticated user principal name does not match the enrollment package storage identifier
        /// </summary>
        AzureADUserPrincipalMismatch,                       // The authenticated user principal name does not match the enrollment package storage identifier

        /// <summary>
        /// The current user groups does not have privilege to retrieve the enrollment key from the cloud
        /// </summary>
        AzureADUserInvalidUserGroup,                        // current user groups does not have privilege to retrieve the enrollment key from the cloud

        // Kms specific errors
        KmsUnauthorized = 0x0191,                           // for KMS: it was assumed that 401/403 is turning into a 500 eror without this code being here
        /// <summary>
        /// Members without an explicit value count up from the previous one, so KmsKeyDoesNotExist
        /// is 0x0192 and inserting a member here renumbers every code after it.
        /// </summary>
        KmsKeyDoesNotExist,
        KmsKeyDoesNotExistInTableStorage,
        KmsUploadKeyErrorInKeyVault,
        KmsUploadKeyUnauthorized,
        KmsInvalidAzureADLogin,
        KmsNoUserGroups,
        KmsInvalidUserGroup,
        KmsInvalidAccessToken,
        KmsAccessTokenExpired,
        KmsAccessTokenInvalidTenantId,
        KmsAccessTokenTenantIdMismatch,
        KmsInvalidKeyId,
        KmsDeleteKeyUnauthorized,
        KmsKeyVaultSoftDeleteUnrecoverableState,
        KmsInvalidGetKeysRequest,
        KmsGetKeysUnauthorized,
        KmsInvalidRequestPayload,
        KmsRequestRequired,
        KmsKeyNotConcurrent,
        /// <summary>
        /// The explicit value restarts the run at 0x01ae; the members between KmsKeyDoesNotExist
        /// and here must not grow past 0x01ad or two names would share a number.
        /// </summary>
        KmsAddPermissionsUnauthorized = 0x01ae,
        KmsAddPermissionsInvalid,
        KmsDeletePermissionsUnauthorized,
        KmsDeletePermissionsInvalid,
        KmsGetPermissionsUnauthorized,
        KmsGetPermissionsInvalid,
        KmsUpdatePermissionsUnauthorized,
        KmsUpdatePermissionsInvalid,
        KmsIncorrectContentType,
        KmsBulkUploadPermissionsInvalid,
        /// <summary>
        /// This implicit run ends at 0x01b8; adding members before it must keep it below 0x01f5,
        /// where KmsDuplicateKey starts.
        /// </summary>
        KmsInvalidJsonVersion,              // json key "version" is not supported
        KmsDuplicateKey = 0x01f5,
        /// <summary>
        /// Set explicitly even though it would follow KmsDuplicateKey anyway, pinning its value if
        /// members are ever added above it.
        /// </summary>
        KmsGetSigningKeyInvalid = 0x01f6,
        KmsDeleteKeyInvalid,
        KmsUpdateKeyInvalid,
        /// <summary>
        /// Starts a new block at 0x0259, so the codes after it run to 0x025f.
        /// </summary>
        KmsGetCommandRequestInvalid = 0x0259,
        KmsGetCommandNoKey,
        KmsCommandsUnauthorized,
        KmsGetCommandSigningCertInvalid,
        KmsGetSigningCertExportableInvalid,
        KmsGetP21SKProvisioningPayloadInvalid,
        KmsKeyCannotBeUsedForDecryption,
        /// <summary>
        /// The phone app's codes start a new block at 0x0300 and count up from there.
        /// </summary>
        Invalid_QRCode = 0x0300,
        Invalid_QRCodeImage,
        Invalid_QRCodePackage,
        Invalid_QRCodePayload,
        QR_CODE_HAS_ENCRYPTION,
        QR_CODE_MISSING_ENCRYPTION,
        PASS_PHRASE_EXCEPTION,
        PIN_CHECKSUM_MISMATCH,
        INVALID_PIN_LENGTH,
        NO_MATCH_USER_ENROLLED,
        ERROR_IN_ACQUIRING_AUTH_TOKEN,
        ERROR_IN_GETTING_USER_FROM_AAD,
        ERROR_IN_MATCHING_USER,
        ERROR_IN_GETTING_AAD_GROUPS,
        ERROR_IN_AZURE_AUTHENTICATION,
        InvalidEmailDomain,
        AuthenticationTokenNullError,
        GraphAzureAPIResponseNotValid,
        UserNotMatchingError,
        UnauthorizedWithAAD,
        AuthenticationTokenAcquisitionFailure,
        VersionNumber,
        PassPhraseRequired,
        DecryptionFailure,
        InvalidNonce,
        KmsPushPayloadMac,
        UnknownPinRequest,
        ExceedMaximumRetry,
        KMSLicenseExpired,
        UserAuthRequired,
        InvalidTokenApp,
        InvalidIssuer,
        InvalidAzureCredentials,
        InvalidTokenAudience,
        KmsPushPayloadExpired,
        IncorrectPassPhrase,
        UserAuthValuesMissing,
        MissingAzureCredentials,
        AuthenticationTokenExpired,
    }
}
