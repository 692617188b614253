using IXVEVO.SureAdmin.Core.Models;

namespace IXVEVO.SureAdmin.Core.Interfaces
{
    /// <summary>
    /// Every method accepts a null package and reports the outcome through a status value.
    /// </summary>
    public interface IPinDecoderService
    {
        /// <summary>
        /// Checks if there is a valid pass phrase available to decode the package
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        ValidatePassPhraseStatus HasValidPassPhrase(EnrollmentPackage? package);

        /// <summary>
        /// Validates an zero touch enrollment package by checking the post enrollment fields
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        UnEncryptedEnrollmentStatus ValidateUnEncryptedEnrollmentPackage(EnrollmentPackage? package);

        /// <summary>
        /// Gets the Unlock PIN from the enrollment package
        /// </summary>
        /// <param name="package"></param>
        /// <returns></returns>
        (string Pin, PinDecodeStatus Status) GetEnrollmentPin(EnrollmentPackage? package);

        /// <summary>
        /// Returns decoded Challenge-Response Unlock PIN
        /// </summary>
        /// <param name="challengeResponsePackage"></param>
        /// <param name="enrollmentPackage"></param>
        /// <returns></returns>
        (string Pin, PinDecodeStatus Status) GetUnlockPin(BaseChallengeResponsePackage? challengeResponsePackage, EnrollmentPackage? enrollmentPackage);
    }
}
