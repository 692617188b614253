/*
 * A distinct exception type with no members of its own. Each constructor forwards to
 * BaseBeamException unchanged, so the error code and serialization behave as they do there, and
 * only the type lets a catch clause single it out.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.SureAdmin.Core.Exceptions
{
    [Serializable]
    public class QRCodeTamperedException : BaseBeamException
    {
        public QRCodeTamperedException()
        {
        }

        public QRCodeTamperedException(ErrorCode errorCode) : base(errorCode)
        {
        }

        public QRCodeTamperedException(string message) : base(message)
        {

        }

        public QRCodeTamperedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected QRCodeTamperedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
