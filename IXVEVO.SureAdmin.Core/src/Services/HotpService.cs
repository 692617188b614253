using System;
using IXVEVO.SureAdmin.Core.Interfaces;
using OtpNet;

namespace IXVEVO.SureAdmin.Core.Services
{
    /// <summary>
    /// HOTP (RFC 4226, HMAC-SHA1) at counter 0, through Otp.NET.
    /// </summary>
    public class HotpService : IHotpService
    {
        /// <summary>
        /// Otp.NET makes 6 to 8 digits; fewer are the last digits of the 8-digit code, which is
        /// the same truncated value taken modulo a smaller power of ten.
        /// </summary>
        public int GenerateHOTP(byte[] key, int digits = 4)
        {
            int code = int.Parse(new Hotp(key, OtpHashMode.Sha1, 8).ComputeHOTP(0));
            return code % (int)Math.Pow(10, digits);
        }

        public byte[] GenerateRandomKey(int byteLength = 32)
        {
            return KeyGeneration.GenerateRandomKey(byteLength);
        }
    }
}
