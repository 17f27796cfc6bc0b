/*
 * Contract for a consumer given OpenCV Mat frames and bitmap width and height.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;

// ReSharper disable TooManyChainedReferences

namespace UaidReader.OCRB
{
    public interface IFrameDrawing
    {
        void NewFrame(Mat frame);
        void NewBitmapSource(int Width, int Height);
    }
}
