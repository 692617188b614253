/*
 * Exception for a pass phrase that does not match. It adds no state of its own and forwards each
 * constructor to BaseBeamException, so its error code, serialized fields and ToString output all
 * come from that base.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.SureAdmin.Core.Exceptions
{
    [Serializable]
    public class InvalidPassPhraseException : BaseBeamException
    {
        public InvalidPassPhraseException()
        {
        }

        public InvalidPassPhraseException(ErrorCode errorCode):base(errorCode)
        {
        }

        public InvalidPassPhraseException(string message) : base(message)
        {

        }

        public InvalidPassPhraseException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InvalidPassPhraseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
