/*
 * Finds character-sized shapes in a grayscale copy of a color image and groups them into text
 * rows. The constructor converts the image to gray once. FindBlocks then thresholds, smooths and
 * edge-detects that copy, keeps the external contours whose boxes fit a character size, and chains
 * them left to right into rows sorted top to bottom. Dispose releases the gray copy.
 */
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
            // Expects a BGR color image; the gray copy belongs to this object and is freed in
            // Dispose.
            Image = ImgSrc.CvtColor(ColorConversionCodes.BGR2GRAY);
        }

        protected override void Dispose(bool disposing)
        {
            Image?.Dispose();
            Image = null;
            base.Dispose(disposing);
        }

        public virtual Block[][] FindBlocks()
        {
            List<Block[]> rows = new List<Block[]>();
            using (var threshold = Image.Threshold(200, 255, ThresholdTypes.BinaryInv))
            using (var blurred = threshold.MedianBlur(3))
            using (var gaussianBlurred = blurred.GaussianBlur(new Size(3, 3), 2.2, 0))
            using (var edges = gaussianBlurred.Canny(100, 200, 3, false))
            {
                // Each box comes from the contour simplified with a 2 px tolerance; only boxes 6
                // to 40 px wide and 11 to 50 px tall are kept, so specks and large shapes drop
                // out.
                var blocks = new List<Block>(edges.FindContoursAsArray(
                    RetrievalModes.External, ContourApproximationModes.ApproxNone)
                    .Select(x =>
                    {
                        return new Block(x, Cv2.BoundingRect(Cv2.ApproxPolyDP(x, 2, true)));
                    })
                    .Where(x => x.Bounding.Width <= 40 && x.Bounding.Width > 5 && x.Bounding.Height <= 50 && x.Bounding.Height > 10)
                    .OrderBy(x => x.Bounding.Left));

                while (blocks.Count > 0)
                {
                    var row = new List<Block>();

                    Block element = blocks[0];
                    while (element != null)
                    {
                        blocks.Remove(element);
                        row.Add(element);
                        // Adding a Size widens the box 70 px to the right: a box at x 100 with
                        // width 20 reaches x 100 to 189, and the next block must overlap that area
                        // to join the row.
                        var reach = element.Bounding + new Size(70, 0);
                        // blocks stays sorted by Left, so this picks the leftmost remaining block
                        // that touches the reach; null ends the row.
                        element = blocks.FirstOrDefault(x => x.Bounding.IntersectsWith(reach));
                    }
                    rows.Add(row
                        .OrderBy(x => x.Bounding.Left)
                        .ToArray());
                }
                
            }

            // Each row starts with one block, so x[0] exists; rows are ordered by the top of their
            // leftmost block.
            return rows
                .OrderBy(x => x[0].Bounding.Top)
                .ToArray();
             
        }
    }
}
