// Stand-in for OpenCvSharp4.Extensions (not served here): only the Mat to Bitmap conversion that
// DetectMRZ and WebCameraWindow call. OpenCvSharp encodes the Mat as PNG and System.Drawing
// decodes it, so a 3-channel BGR Mat gives a 24 bpp bitmap.
using System.Drawing;
using System.IO;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        public static Bitmap ToBitmap(this Mat src)
        {
            // The stream stays open: a Bitmap read from a stream needs it for its lifetime.
            return new Bitmap(new MemoryStream(src.ToBytes(".png")));
        }
    }
}
