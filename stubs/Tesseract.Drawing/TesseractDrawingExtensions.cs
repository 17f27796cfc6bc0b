// Stand-in for the Bitmap entry of Tesseract (its netstandard build has no Process(Bitmap)): the
// bitmap is handed to the engine as a Pix read from its PNG bytes.
using System.Drawing;
using System.IO;

namespace Tesseract
{
    public static class TesseractDrawingExtensions
    {
        public static Page Process(this TesseractEngine engine, Bitmap image, PageSegMode? pageSegMode = null)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                var pix = Pix.LoadFromMemory(stream.ToArray());
                // The Pix lives as long as the page that reads it.
                var page = engine.Process(pix, pageSegMode);
                page.Disposed += (sender, e) => pix.Dispose();
                return page;
            }
        }
    }
}
