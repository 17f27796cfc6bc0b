using OpenCvSharp;
using System.Collections.Generic;
using System.Linq;
using Tesseract;
using Rect = OpenCvSharp.Rect;

namespace UaidReader.OCRB
{
    using OpenCvSharp.Extensions;

    /// <summary>
    /// Finds the machine-readable lines among the rows and reads them one character at a time.
    /// </summary>
    public class DetectMRZ : DetectChars
    {
        #region static

        /// <summary>
        /// One engine is shared by all instances; the lazy init has no lock.
        /// </summary>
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
            // Two rows of 44 characters are used; any other non-zero count of 44-character rows is
            // rejected rather than falling through to 30-character rows.
            var res = Blocks.Where(x => x.Length == 44)
                .Select(x => x.Select(b => b.Bounding).ToArray()).ToArray();
            if (res.Length == 2)
                return res;
            else if (res.Length != 0)
                return null;

            // Otherwise exactly three 30-character rows are needed.
            res = Blocks.Where(x => x.Length == 30)
                .Select(x => x.Select(b => b.Bounding).ToArray()).ToArray();
            if (res.Length == 3)
                return res;

            return null;
        }

        public bool Process()
        {
            var mrzLines = GetMrzLines();
            if (mrzLines == null)
                return false;
            
            foreach (var line in mrzLines)
            {
                string str = "";
                foreach (var chars in line)
                    using (var mask = new Mat(this.Image, chars))
                    using (var limg = mask.ToBitmap())
                    using (var page = Engine.Process(limg, PageSegMode.SingleChar))
                    {
                        // An empty OCR result adds nothing, so that line comes out shorter than
                        // its block count.
                        var c = page.GetText().FirstOrDefault();

                        str += c;
                    }
                MRZ.Add(str);
            }

            return true;
        }
        public DetectMRZ(Mat ImgSrc) : base(ImgSrc)
        {
            // Rows of 20 or fewer blocks are dropped here; they could never be MRZ lines anyway.
            Blocks = FindBlocks().Where(x => x.Length > 20).ToArray();
            MRZ = new List<string>();
        }
    }
}
