/*
 * Holds one detected character shape: its contour points and the bounding box used for grouping
 * and cropping.
 */
using OpenCvSharp;

namespace UaidReader.OCRB
{
    public class Block
    {
        public Point[] Points { get; private set; }
        public Rect Bounding { get; private set; }
        public Block(Point[] Points, Rect Bounding)
        {
            this.Points = Points;
            this.Bounding = Bounding;
        }
    }
}
