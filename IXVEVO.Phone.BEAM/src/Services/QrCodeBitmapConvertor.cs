/*
 * Turns an image, given either as a content URI string or as a stream, into a QRCodeBitmap: a flat
 * RGBA byte array plus its width and height, ready for QR decoding. Both entry points decode to an
 * Android Bitmap, copy its pixels through GetRgbBytes and then release the bitmap. On Android P
 * and later the URI goes through ImageDecoder with a listener that forces a software bitmap, while
 * earlier versions use MediaStore.
 */
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using IXVEVO.Phone.BEAM.Models;
using System.Collections.Generic;
using Uri = Android.Net.Uri;
using Color = Android.Graphics.Color;

namespace IXVEVO.Phone.BEAM.Services
{
    public class QrCodeBitmapConvertor
    {
        public QRCodeBitmap FromDataString(ContentResolver contentResolver, string dataString)
        {
            Bitmap img;
            // ImageDecoder only exists from P onward, so earlier versions fall back to
            // MediaStore.Images.Media.GetBitmap.
            if (Build.VERSION.SdkInt < BuildVersionCodes.P)
            {
                img = MediaStore.Images.Media.GetBitmap(contentResolver, Uri.Parse(dataString));
            }
            else
            {
                ImageDecoder.Source source = ImageDecoder.CreateSource(contentResolver,
                     Uri.Parse(dataString));
                img = ImageDecoder.DecodeBitmap(source, new SoftwareAllocatorListener());
            };

            // Width and height are taken from the decoded bitmap so the byte count always equals
            // width * height * 4. The bitmap is released once its pixels are copied.
            using (img)
            {
                return new QRCodeBitmap{Bitmap = GetRgbBytes(img, img.Width, img.Height), Width = img.Width, Height = img.Height};
            }
        }
        /// <summary>
        /// Reads pixels row by row from the top and appends R, G, B, A for each one, so pixel (x,
        /// y) starts at index (y * width + x) * 4. For example, a 3 x 2 image gives 24 bytes, and
        /// pixel (2, 1) starts at 20.
        /// </summary>
        private static byte[] GetRgbBytes(Bitmap image, int width, int height)
        {
            List<byte> bytes = new List<byte>();
            Color color;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // GetPixel returns a packed ARGB int, which the Color struct splits into
                    // separate channels.
                    color = new Color(image.GetPixel(x, y));

                    bytes.AddRange(new[] { color.R, color.G, color.B, color.A });
                }
            }
            return bytes.ToArray();
        }

        public QRCodeBitmap FromStream(System.IO.Stream stream)
        {
            using Bitmap img = BitmapFactory.DecodeStream(stream);
            return new QRCodeBitmap
            {
                Bitmap = GetRgbBytes(img, img.Width, img.Height),
                Width = img.Width,
                Height = img.Height
            };
        }

        /// <summary>
        /// Asks ImageDecoder for a software bitmap: by default it may give a hardware bitmap, whose
        /// pixels GetPixel cannot read.
        /// </summary>
        private sealed class SoftwareAllocatorListener : Java.Lang.Object, ImageDecoder.IOnHeaderDecodedListener
        {
            public void OnHeaderDecoded(ImageDecoder decoder, ImageDecoder.ImageInfo info, ImageDecoder.Source source)
            {
                decoder.Allocator = ImageDecoderAllocator.Software;
            }
        }
    }
}
