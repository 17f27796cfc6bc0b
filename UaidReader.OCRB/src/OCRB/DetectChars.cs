using OpenCvSharp;
using System.Collections.Generic;
using System.Linq;

namespace UaidReader.OCRB
{
    public class DetectChars : Abstraction.Disposable
    {
        public Mat Image { get; protected set; }
        public DetectChars(Mat ImgSrc)
        {
            Image = ImgSrc.CvtColor(ColorConversionCodes.BGR2GRAY);
        }

        protected override void Dispose(bool disposing)
        {
            Image?.Dispose();
            Image = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns rows of character blocks, top to bottom, each sorted left to right.
        /// </summary>
        public virtual Block[][] FindBlocks()
        {
            List<Block[]> Blocks = new List<Block[]>();
            using (var threshold = Image.Threshold(200, 255, ThresholdTypes.BinaryInv))
            using (var blurred = threshold.MedianBlur(3))
            using (var Gablurred = blurred.GaussianBlur(new Size(3, 3), 2.2, 0))
            using (var cedges = Gablurred.Canny(100, 200, 3, false))
            {
                var superblocks = new List<Block>(cedges.FindContoursAsArray(
                    RetrievalModes.External, ContourApproximationModes.ApproxNone)
                    .Select(x =>
                    {
                        return new Block(x, Cv2.BoundingRect(Cv2.ApproxPolyDP(x, 2, true)));
                    })
                    .Where(x => x.Bounding.Width <= 40 && x.Bounding.Width > 5 && x.Bounding.Height <= 50 && x.Bounding.Height > 10)
                    .OrderBy(x => x.Bounding.Left));

                while (superblocks.Count > 0)
                {
                    var superblock = new List<Block>();

                    Block element = superblocks[0];
                    while (element != null)
                    {
                        superblocks.Remove(element);
                        superblock.Add(element);
                        // Widens the box 70 px to the right, so a character joins the row when the
                        // next one starts within that gap.
                        var h = element.Bounding + new Size(70, 0);
                        element = superblocks.FirstOrDefault(x => x.Bounding.IntersectsWith(h));
                    }
                    Blocks.Add(superblock
                        .OrderBy(x => x.Bounding.Left)
                        .ToArray());
                }
                
            }

            // Every row holds at least one element, so x[0] is always valid.
            return Blocks
                .OrderBy(x => x[0].Bounding.Top)
                .ToArray();
             
        }
    }
}
