namespace IXVEVO.Phone.BEAM.Models
{
    /// <summary>
    /// An image as RGBA bytes, four a pixel, row by row.
    /// </summary>
    public class QRCodeBitmap
    {
        public byte[] Bitmap { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
