/*
 * Reads a QRCodeBitmap and returns the scan result as a string.
 */
using IXVEVO.Phone.BEAM.Models;

namespace IXVEVO.Phone.BEAM.Interfaces
{
    public interface IQrCodeScanningService
    {
        string ScanBitmap(QRCodeBitmap qrCodeBitmap);
    }
}
