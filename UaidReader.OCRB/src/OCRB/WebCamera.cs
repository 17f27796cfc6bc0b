/*
 * Streams frames from a chosen camera to an IFrameDrawing target. Start stops any previous capture
 * and refuses devices whose largest size is under 1280x720. It then opens the capture at that
 * size, sizes the drawing surface from the first frame and starts a background read loop. The loop
 * and Stop share captureLock, so Stop returns only after the loop has left, and the capture is
 * released after that.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using OpenCvSharp;

namespace UaidReader.OCRB
{
    using Abstraction;

    public class WebCamera : Disposable
    {
        public System.Collections.ObjectModel.Collection<DeviceInfo> Devices { get; protected set; }
        public IFrameDrawing Drawing { get; private set; }
        public bool IsRunning { get; private set; }
        public VideoCapture Capture { get; private set; }
        private readonly object captureLock = new object();

        private void ImageRead(VideoCapture capture)
        {
            lock (captureLock)
            {
                using (var mat = new Mat())
                {
                    // The same Mat is refilled for every frame, so receivers must finish with it
                    // or copy it before NewFrame returns; the loop also ends on a failed read or
                    // an empty frame.
                    while (IsRunning && capture.Read(mat) && mat.Width > 0)
                    {
                        NewFrame(mat);
                    }
                }

                // A loop whose capture a later Start has replaced leaves the new loop's flag alone.
                if (capture == Capture) IsRunning = false;
            }
        }

        public bool Start(DeviceInfo device)
        {
            this.Stop();

            if (device != null)
            {
                LogHelper.Log("[resolution] " + string.Join(" _ ", device.Resolutions.Select(x => x.ToString())));
                LogHelper.Log("[MaxResolution] " + device.MaxResolution.ToString());

                if (device.MaxResolution.Width < 1280 || device.MaxResolution.Height < 720)
                {
                    Message.ShowError("Роздільна здатність HD не підтримується веб-камерою");
                    return false;
                }

                using (var firstFrame = new Mat())
                {
                    Capture = new VideoCapture(device.Index);
                    this.IsRunning = Capture.IsOpened();

                    // Requests the device's largest size; the first frame read below shows the
                    // size that is actually delivered.
                    Capture.Set(VideoCaptureProperties.FrameWidth, device.MaxResolution.Width);
                    Capture.Set(VideoCaptureProperties.FrameHeight, device.MaxResolution.Height);

                    if (Capture.Read(firstFrame)) //지원 해상도 그대로 수행
                    {
                        // The drawing surface takes the first frame's real dimensions, and later
                        // frames are drawn into it.
                        Drawing?.NewBitmapSource(firstFrame.Width, firstFrame.Height);
                        NewFrame(firstFrame);
                    }
                }

                if (this.IsRunning)
                {
                    // The loop gets the capture opened here, not whatever Capture holds when it runs.
                    var capture = Capture;
                    Task.Run(() =>
                    {
                        ImageRead(capture);
                    });
                }
            }

            return IsRunning;
        }

        public void Stop()
        {
            this.IsRunning = false;
            // Taking and releasing the lock blocks until a running read loop has seen IsRunning
            // turn false and has exited.
            lock (captureLock) ;
            Capture?.Release();
            Capture = null;
        }
        public void NewFrame(Mat frame)
        {
            // Exceptions from the drawing target are swallowed, so one bad frame does not end the
            // read loop.
            try
            {
                Drawing?.NewFrame(frame);
            }
            catch { }
        }

        public WebCamera(IFrameDrawing Drawing)
        {
            this.Drawing = Drawing ?? throw new ArgumentNullException("Drawing");
            this.Devices = new System.Collections.ObjectModel.Collection<DeviceInfo>(DeviceInfo.GetDevices());
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this.Stop();
        }
    }
}
