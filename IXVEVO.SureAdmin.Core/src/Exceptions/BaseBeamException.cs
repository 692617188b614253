/*
 * Base exception for the library's errors. It carries an ErrorCode that is set only through the
 * ErrorCode constructor and otherwise keeps the enum's default. It supports binary serialization
 * by writing the code together with fields taken from the innermost exception, and it renders
 * itself as just the numeric code.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IXVEVO.SureAdmin.Core.Exceptions
{
    [Serializable]
    public class BaseBeamException : Exception
    {
        [JsonProperty("ErrorCode")]
        public ErrorCode ErrorCode { get; private set; }

        public BaseBeamException()
        {
        }

        public BaseBeamException(ErrorCode errorCode):base()
        {
            ErrorCode = errorCode;
        }

        public BaseBeamException(string message) : base(message)
        {

        }

        public BaseBeamException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected BaseBeamException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ErrorCode = (ErrorCode)info.GetInt32("errorCode");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // GetBaseException follows InnerException links down to the innermost exception, so
            // the data, inner exception, help link and HResult written below come from that
            // exception rather than from this instance.
            var ex = GetBaseException();
            info.AddValue("errorCode", ErrorCode);
            info.AddValue("data", ex.Data);
            info.AddValue("innerException", ex.InnerException);
            info.AddValue("helpLink", ex.HelpLink);
            info.AddValue("hResult", ex.HResult);
            base.GetObjectData(info, context);
        }

        public override string ToString()
        {
            return string.Format("Error Code: {0}", (int)ErrorCode);
        }
    }
}
