/*
 * Separate from both QRCodeTamperedException and InvalidPassPhraseException, because it derives
 * from BaseBeamException directly, so a catch for either of those does not catch it. Every
 * constructor forwards to the base unchanged, which keeps its error code and serialization.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.SureAdmin.Core.Exceptions
{
    [Serializable]
    public class QRCodeTamperedOrInvalidPassPhraseException : BaseBeamException
    {
        public QRCodeTamperedOrInvalidPassPhraseException()
        {
        }

        public QRCodeTamperedOrInvalidPassPhraseException(ErrorCode errorCode) : base(errorCode)
        {
        }

        public QRCodeTamperedOrInvalidPassPhraseException(string message) : base(message)
        {

        }

        public QRCodeTamperedOrInvalidPassPhraseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected QRCodeTamperedOrInvalidPassPhraseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
