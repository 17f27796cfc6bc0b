/*
 * Reads a machine-readable zone by treating rows of detected character blocks as MRZ lines and
 * recognizing each block with Tesseract. The constructor finds rows and keeps those with more than
 * 20 blocks. Process picks two 44-block rows or three 30-block rows and appends one recognized
 * string per line to MRZ. A single OCR engine is created on first use and shared by every
 * instance.
 */
using OpenCvSharp;
using System.Collections.Generic;
using System.Linq;
using Tesseract;
using Rect = OpenCvSharp.Rect;

namespace UaidReader.OCRB
{
    using OpenCvSharp.Extensions;

    public class DetectMRZ : DetectChars
    {
        #region static

        static TesseractEngine __engine;

        #endregion

        public Block[][] Blocks { get; protected set; }
        public List<string> MRZ { get; protected set; }

        public static TesseractEngine Engine
        {
            get
            {
                if (__engine == null)
                {
                    // Loads the "ocrb" language data from DirUtils.PathToTessData and limits
                    // output to digits, capital letters and '<'.
                    __engine = new TesseractEngine(DirUtils.PathToTessData, "ocrb", EngineMode.TesseractOnly);
                    __engine.SetVariable("tessedit_char_whitelist",
                        "1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ<");
                    __engine.SetVariable("tessedit_unrej_any_wd", true);
                }

                return __engine;
            }
        }

        private Rect[][] GetMrzLines()
        {
            // Two rows of 44 match the passport layout and three rows of 30 the ID-card layout;
            // any count of 44-block rows other than zero or two rejects the frame without trying
            // 30.
            var lines = Blocks.Where(x => x.Length == 44)
                .Select(x => x.Select(b => b.Bounding).ToArray()).ToArray();
            if (lines.Length == 2)
                return lines;
            else if (lines.Length != 0)
                return null;

            lines = Blocks.Where(x => x.Length == 30)
                .Select(x => x.Select(b => b.Bounding).ToArray()).ToArray();
            if (lines.Length == 3)
                return lines;

            return null;
        }

        public bool Process()
        {
            var mrzLines = GetMrzLines();
            if (mrzLines == null)
                return false;
            
            foreach (var line in mrzLines)
            {
                string text = "";
                // Each block's box is cut from the gray image and read as a single character.
                foreach (var bounds in line)
                    using (var charImage = new Mat(this.Image, bounds))
                    using (var bitmap = charImage.ToBitmap())
                    using (var page = Engine.Process(bitmap, PageSegMode.SingleChar))
                    {
                        // An empty OCR result adds '\0', so the line keeps its block count.
                        text += page.GetText().FirstOrDefault();
                    }
                // Process appends, so a second call adds the same lines again.
                MRZ.Add(text);
            }

            return true;
        }
        public DetectMRZ(Mat ImgSrc) : base(ImgSrc)
        {
            Blocks = FindBlocks().Where(x => x.Length > 20).ToArray();
            MRZ = new List<string>();
        }
    }
}
