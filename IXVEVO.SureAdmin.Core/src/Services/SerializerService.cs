using IXVEVO.SureAdmin.Core.Exceptions;
using IXVEVO.SureAdmin.Core.Interfaces;
using IXVEVO.SureAdmin.Core.Models;
using Newtonsoft.Json.Linq;

namespace IXVEVO.SureAdmin.Core.Services
{
    /// <summary>
    /// Reads the package's "Type" and hands the text to the method for that package type; each
    /// app supplies its own concrete package classes by overriding the four methods.
    /// </summary>
    public abstract class SerializerService : ISerializerService
    {
        /// <summary>
        /// Text that is no JSON object throws a JSON exception; a type this service does not read
        /// throws a BaseBeamException with QRCodeDeserialization.
        /// </summary>
        public Package Deserialize(string text)
        {
            string type = JObject.Parse(text).Value<string>("Type");
            int.TryParse(type, out int typeNumber);

            switch ((PackageType)typeNumber)
            {
                case PackageType.SelfEnrollment:
                    return DeserializeToSelfEnrollmentPackage(text);
                case PackageType.CentralEnrollment:
                    return DeserializeToCentralEnrollmentPackage(text);
                case PackageType.ChallengeResponse:
                    return DeserializeToChallengeResponsePackage(text);
                case PackageType.OneTimeUseEnrollment:
                    return DeserializeToOneTimeUseEnrollmentPackage(text);
                default:
                    throw new BaseBeamException(ErrorCode.QRCodeDeserialization);
            }
        }

        protected abstract Package DeserializeToSelfEnrollmentPackage(string data);

        protected abstract Package DeserializeToCentralEnrollmentPackage(string data);

        protected abstract Package DeserializeToChallengeResponsePackage(string data);

        protected abstract Package DeserializeToOneTimeUseEnrollmentPackage(string data);
    }
}
