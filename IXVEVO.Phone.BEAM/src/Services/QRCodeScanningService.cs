/*
 * Decodes a QR code from raw pixels. ScanBitmap wraps the RGBA buffer of a QRCodeBitmap in a ZXing
 * luminance source, binarizes it and runs a multi-format reader limited to QR codes, returning the
 * decoded text.
 */
using System.Collections.Generic;
using Android.Provider;
using BarcodeScanner.Mobile;
using IXVEVO.Phone.BEAM.Interfaces;
using IXVEVO.Phone.BEAM.Models;
using ZXing;
using ZXing.Common;
using ZXing.Multi.QrCode;

namespace IXVEVO.Phone.BEAM.Services
{
    public class QRCodeScanningService : IQrCodeScanningService
    {
        public QRCodeScanningService()
        {
        }

        public string ScanBitmap(QRCodeBitmap qrCodeBitmap)
        {
            var reader = new MultiFormatReader();

            // The buffer must hold four bytes per pixel in R, G, B, A order for width * height
            // pixels, which is the layout QrCodeBitmapConvertor produces.
            ZXing.RGBLuminanceSource luminanceSource = new ZXing.RGBLuminanceSource(qrCodeBitmap.Bitmap, qrCodeBitmap.Width, qrCodeBitmap.Height, ZXing.RGBLuminanceSource.BitmapFormat.RGBA32);
            ZXing.BinaryBitmap bitmap = new ZXing.BinaryBitmap(new HybridBinarizer(luminanceSource));

            // PURE_BARCODE tells ZXing the image holds just the code rather than a code inside a
            // larger scene, and the format list keeps other symbologies out.
            Dictionary<DecodeHintType, object> hints = new Dictionary<DecodeHintType, object>
                                                           {
                                                               { ZXing.DecodeHintType.PURE_BARCODE, "TRUE" },
                                                               {
                                                                   ZXing.DecodeHintType.POSSIBLE_FORMATS, new List<BarcodeFormat> { BarcodeFormat.QR_CODE }
                                                               }
                                                           };

            var result = reader.decode(bitmap, hints);

            // When nothing decodes, the null result gives back null text.
            return result?.Text;
        }



    }
}
