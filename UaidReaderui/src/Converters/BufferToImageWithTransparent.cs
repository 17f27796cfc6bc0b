/*
 * Decodes image bytes with the base converter and converts them to 32-bit BGRA. It then sets alpha
 * to zero on every pixel whose blue, green and red are all at least 0xF0, so a near-white
 * background becomes transparent. The new bitmap is frozen before it is returned.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UaidReader.ui.Converters
{
    /// <summary>
    /// Like BufferToImageSource, with the white background made transparent (signatures printed
    /// over the page).
    /// </summary>
    public class BufferToImageWithTransparent : BufferToImageSource
    {
        /// <summary>
        /// The same threshold applies to each channel, so off-white pixels of 240 and above also
        /// turn transparent.
        /// </summary>
        private const byte White = 0xF0;

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var source = Decode(value as byte[]);
            if (source == null)
                return null;

            var bgra = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            var pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            // In Bgra32 the bytes of a pixel are B, G, R, A, so i+3 is the alpha byte.
            for (int i = 0; i < pixels.Length; i += 4)
            {
                if (pixels[i] >= White && pixels[i + 1] >= White && pixels[i + 2] >= White)
                    pixels[i + 3] = 0;
            }
            var image = BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight, source.DpiX, source.DpiY, PixelFormats.Bgra32, null, pixels, stride);
            image.Freeze();
            return image;
        }
    }
}
