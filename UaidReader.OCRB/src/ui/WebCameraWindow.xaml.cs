/*
 * Hosts a camera preview dialog that scans each frame for an MRZ and closes with the parsed result
 * once a valid one is read. The window is the WebCamera's drawing target. NewFrame runs on the
 * camera's read thread: it crops a fixed band near the bottom, sharpens it, runs DetectMRZ, draws
 * what it found and a guide rectangle, and hands a bitmap to Drawing, which copies it into a
 * WriteableBitmap on the UI thread. Choosing a device restarts the camera and saves its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System.ComponentModel;
using Point = OpenCvSharp.Point;
using Size = OpenCvSharp.Size;
using Rect = OpenCvSharp.Rect;

namespace UaidReader.ui
{
    using OCRB;
    using OCRB.Detectors;
    using Core.Extentions;

    /// <summary>
    /// Interaction logic for WebCameraWindow.xaml
    /// </summary>
    public partial class WebCameraWindow : Forms.ChildWindow, IFrameDrawing,
         System.IDisposable
    {
        
        /// <summary>
        /// Starts signaled and is closed in OnClosing; result callbacks check it so that none act
        /// once the window is closing.
        /// </summary>
        private System.Threading.EventWaitHandle ResultSet { get; set; }
        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);

        public System.Collections.ObjectModel.Collection<DeviceInfo> Devices { get; protected set; }
        /// <summary>
        /// Read-only "Source" property holding the WriteableBitmap the preview shows; only
        /// NewBitmapSource sets it, through this key.
        /// </summary>
        private static readonly System.Windows.DependencyPropertyKey SourcePropertyKey
       = System.Windows.DependencyProperty.RegisterReadOnly("Source", typeof(BitmapSource),
       typeof(WebCameraWindow), new PropertyMetadata(null));

        public DeviceInfo SelectDevice
        {
            get { return (DeviceInfo)GetValue(SelectDeviceProperty); }
            private set { SetValue(SelectDeviceProperty, value); }
        }

        static readonly DependencyProperty SelectDeviceProperty
            = DependencyProperty.Register("SelectDevice", typeof(DeviceInfo), typeof(WebCameraWindow), new UIPropertyMetadata(null, DeviceChangedCallback));

        static void DeviceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WebCameraWindow window;
            if ((window = d as WebCameraWindow) == null) return;

            // The camera stops before the new value is checked, so clearing the selection leaves
            // it stopped.
            window.Camera?.Stop();

            DeviceInfo device;
            if ((device = e.NewValue as DeviceInfo) == null) return;

            OCRB.Properties.Settings.Default.webcamera_id = device.DevId;
            OCRB.Properties.Settings.Default.Save();
            window.Camera?.Start(device);
        }

        public WebCamera Camera { get; private set; }
        public bool IsFindTextBlock { get; private set; }
        Scalar RectangleColor => IsFindTextBlock ? Scalar.Green : Scalar.Red;

        public WebCameraWindow()
        {
            // Reading Engine creates the shared OCR engine now rather than during the first frame.
            _ = DetectMRZ.Engine;
            ResultSet = new System.Threading.EventWaitHandle(true, System.Threading.EventResetMode.ManualReset);
            Camera = new WebCamera(this);
            Devices = new System.Collections.ObjectModel.Collection<OCRB.DeviceInfo>(Camera.Devices);
            DataContext = this;
            this.InitializeComponent();
            if (Devices.Count > 0)
            {
                string id = OCRB.Properties.Settings.Default.webcamera_id;
                // Restores the device saved by DevId or falls back to the first one; setting it
                // runs DeviceChangedCallback, which starts the camera.
                this.SelectDevice = Devices.FirstOrDefault(x => x.DevId == id) ?? Devices[0];
            }
        }

        public OCRB.Detectors.MRZStringFast ResultMRZ { get; private set; }

        public static OCRB.Detectors.MRZStringFast Input()
        {
            using (WebCameraWindow window = new WebCameraWindow())
            {
                // ResultMRZ is set only together with DialogResult = true, so any other way of
                // closing returns null.
                if (window.ShowDialog() == true)
                    return window.ResultMRZ;
            }
            return null;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            Camera?.Dispose();
            Camera = null;
            ResultSet?.Close();

            base.OnClosing(e);
        }

        public void Dispose()
        {
            Camera?.Dispose();
            Camera = null;
        }

        public void NewFrame(Mat frame)
        {
            var rect = new Rect(0, 0, 1024, 200);
            // Example: a 1280x720 frame gives origin (128, 420), so rect becomes (128, 420, 1024,
            // 200).
            var origin = new Point((frame.Width - rect.Width) / 2, frame.Height - (rect.Height + 100));

            // The band is centered horizontally with its bottom 100 px above the frame's bottom; a
            // frame narrower than 1024 or shorter than 300 px puts it out of bounds and the crop
            // throws, which WebCamera.NewFrame catches.
            rect += origin;
            // The crop shares the frame's pixels, so contours drawn on image later show in the
            // displayed frame at matching positions.
            using (var image = new Mat(frame, rect))
            using (var kernel = Cv2.GetStructuringElement(MorphShapes.Ellipse, new Size(2, 2)))
            using (var sharpen = image.Dilate(kernel, iterations: 1))
            {
                // Dilating with a 2x2 ellipse grows bright areas and thins dark print; the unsharp
                // mask then writes 2.5 × sharpen − blurred + 2 back into sharpen, with a blur
                // kernel sized from sigma 10.
                using (var blurred = sharpen.GaussianBlur(new Size(), 10, 0))
                    Cv2.AddWeighted(sharpen, 2.5, blurred, -1, 2, sharpen);
                
                try
                {
                    // DetectMRZ converts the sharpened BGR crop to gray and finds the character
                    // rows in its constructor.
                    using (var detector = new DetectMRZ(sharpen))
                    {
                        if (detector.Process())
                        {
                            try
                            {
                                // The recognized lines are joined with no separator before
                                // parsing.
                                var mrz = new MRZStringFast(StringExtensions.JoinEx("", detector.MRZ.ToArray()));
                                // DialogResult has to be set on the UI thread, hence the
                                // dispatcher hop.
                                if (mrz.Check())
                                    this.Dispatcher?.InvokeAsync(() =>
                                    {
                                        if(!ResultSet.SafeWaitHandle.IsClosed && ResultSet.WaitOne(1))
                                        {
                                            this.ResultMRZ = mrz;
                                            DialogResult = true;
                                        }
                                    });
                            }
                            catch (Exception) { }
                        }

                        // The flag turns the guide rectangle green instead of red.
                        this.IsFindTextBlock = detector.Blocks?.Length > 0;
                        if (this.IsFindTextBlock)
                        {
                            foreach (var row in detector.Blocks)
                                image.DrawContours(
                                    row.Select(x => x.Points).ToArray(),
                                    -1,
                                    Scalar.LightGreen,
                                    thickness: 2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("[WebCamera][NewFrame]Exception: " + ex.Message);
                }
            }
            // Shrinks the guide by 25 px on each side: (128, 420, 1024, 200) becomes (153, 445,
            // 974, 150).
            rect.Inflate(-25, -25);
            frame.Rectangle(rect, RectangleColor, 2);
            // The guide is drawn even when nothing was recognized.
            Drawing(frame.ToBitmap());
        }

        public void NewBitmapSource(int Width, int Height)
        {
            // Drawing copies later frames into this buffer byte for byte, so they must match its
            // size and Bgr24 layout.
            var bitmap = new WriteableBitmap(Width, Height
                , 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
            
            this.SetValue(SourcePropertyKey, bitmap);
        }

        public void Drawing(System.Drawing.Bitmap frame)
        {
            this.Dispatcher?.InvokeAsync(() =>
            {
                using (frame)
                {
                    if (this.GetValue(SourcePropertyKey
                        .DependencyProperty)
                        is WriteableBitmap bitmap)
                    {
                        var data = frame.LockBits(new System.Drawing.Rectangle(0, 0, frame.Width, frame.Height),
                            System.Drawing.Imaging.ImageLockMode.ReadOnly,
                            frame.PixelFormat);
                        bitmap.Lock();
                        // Copies BackBufferStride × height bytes straight from the locked bitmap
                        // into the back buffer.
                        CopyMemory(bitmap.BackBuffer, data.Scan0, (uint)(bitmap.BackBufferStride * frame.Height));
                        // Marks the whole image as changed so WPF redraws it after Unlock.
                        bitmap.AddDirtyRect(new Int32Rect(0, 0, frame.Width, frame.Height));
                        bitmap.Unlock();
                        frame.UnlockBits(data);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
