// Stand-in for the Android SDK (assembly Mono.Android), which is not available off a device:
// only the members the phone app calls. Pixels are decoded for real with StbImageSharp; the
// content resolver opens file paths and file:// URIs.
using System;
using System.IO;
using StbImageSharp;

namespace Android.App
{
    public static class Application
    {
        /// <summary>
        /// The application context; here one process-wide instance.
        /// </summary>
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content
{
    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    /// <summary>
    /// Opens the content a URI names; here a file path or a file:// URI.
    /// </summary>
    public class ContentResolver
    {
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return File.OpenRead(uri.Path);
        }
    }
}

namespace Java.Lang
{
    /// <summary>
    /// The base of every Android object; Dispose releases what the object holds.
    /// </summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Android.Database
{
    /// <summary>
    /// The app only names this namespace in a using; a namespace needs one type to exist.
    /// </summary>
    public static class NamespacePlaceholder
    {
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// The app only names this namespace in a using; a namespace needs one type to exist.
    /// </summary>
    public static class NamespacePlaceholder
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly System.Uri uri;

        private Uri(System.Uri uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// A URI with a scheme, or a plain file path.
        /// </summary>
        public static Uri Parse(string uriString)
        {
            return new Uri(new System.Uri(uriString, UriKind.RelativeOrAbsolute).IsAbsoluteUri
                ? new System.Uri(uriString)
                : new System.Uri(System.IO.Path.GetFullPath(uriString)));
        }

        public string Path => uri.LocalPath;

        public override string ToString() => uri.ToString();
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        P = 28,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }
}

namespace Android.Graphics
{
    /// <summary>
    /// Pixels as ARGB ints, row by row. A hardware bitmap keeps them where GetPixel cannot read
    /// them, as on a device.
    /// </summary>
    public class Bitmap : Java.Lang.Object
    {
        private int[] pixels;
        private readonly bool isHardware;

        internal Bitmap(int width, int height, int[] pixels, bool isHardware = false)
        {
            Width = width;
            Height = height;
            this.pixels = pixels;
            this.isHardware = isHardware;
        }

        public int Width { get; }

        public int Height { get; }

        public int GetPixel(int x, int y) => isHardware
            ? throw new InvalidOperationException("unable to getPixel(), pixel access is not supported on Config#HARDWARE bitmaps")
            : pixels[y * Width + x];

        internal Bitmap ToHardware() => new Bitmap(Width, Height, pixels, true);

        protected override void Dispose(bool disposing)
        {
            pixels = null;
        }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Decodes a PNG, JPEG, BMP or GIF image; null when the stream holds no image.
        /// </summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return null;
            }

            var pixels = new int[image.Width * image.Height];
            for (int i = 0; i < pixels.Length; i++)
            {
                byte[] d = image.Data;
                pixels[i] = d[4 * i + 3] << 24 | d[4 * i] << 16 | d[4 * i + 1] << 8 | d[4 * i + 2];
            }

            return new Bitmap(image.Width, image.Height, pixels);
        }
    }

    public enum ImageDecoderAllocator
    {
        Default = 0,
        Software = 1,
    }

    /// <summary>
    /// Decodes as a device does from Android P on: to a hardware bitmap, unless the header listener
    /// asks for the software allocator.
    /// </summary>
    public sealed class ImageDecoder : Java.Lang.Object
    {
        private ImageDecoder()
        {
        }

        public ImageDecoderAllocator Allocator { get; set; }

        public interface IOnHeaderDecodedListener
        {
            void OnHeaderDecoded(ImageDecoder decoder, ImageInfo info, Source source);
        }

        public sealed class ImageInfo
        {
            internal ImageInfo()
            {
            }
        }

        public class Source
        {
            internal Source(Android.Content.ContentResolver contentResolver, Android.Net.Uri uri)
            {
                ContentResolver = contentResolver;
                Uri = uri;
            }

            internal Android.Content.ContentResolver ContentResolver { get; }

            internal Android.Net.Uri Uri { get; }
        }

        public static Source CreateSource(Android.Content.ContentResolver contentResolver, Android.Net.Uri uri)
        {
            return new Source(contentResolver, uri);
        }

        public static Bitmap DecodeBitmap(Source source, IOnHeaderDecodedListener listener)
        {
            var decoder = new ImageDecoder();
            listener.OnHeaderDecoded(decoder, new ImageInfo(), source);
            using Stream stream = source.ContentResolver.OpenInputStream(source.Uri);
            Bitmap bitmap = BitmapFactory.DecodeStream(stream);
            return decoder.Allocator == ImageDecoderAllocator.Software ? bitmap : bitmap?.ToHardware();
        }
    }

    /// <summary>
    /// A colour from an ARGB int.
    /// </summary>
    public struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)(argb >> 24);

        public byte R => (byte)(argb >> 16);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Graphics.Bitmap GetBitmap(Android.Content.ContentResolver contentResolver, Android.Net.Uri uri)
                {
                    using Stream stream = contentResolver.OpenInputStream(uri);
                    return Android.Graphics.BitmapFactory.DecodeStream(stream);
                }
            }
        }
    }
}
