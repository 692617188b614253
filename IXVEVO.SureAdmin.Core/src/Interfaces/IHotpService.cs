/*
 * Contract for generating HOTP codes and random keys.
 */
namespace IXVEVO.SureAdmin.Core.Interfaces
{
    public interface IHotpService
    {
        int GenerateHOTP(byte[] key, int digits = 4);
        byte[] GenerateRandomKey(int byteLength = 32);
    }
}
