/*
 * Describes the video input devices that DirectShow reports, with each one's enumeration index,
 * name, device path and capture sizes. GetDevices walks the video input category and asks each
 * device's capture pin for its media types. The constructor derives the largest size from those
 * results.
 */
using DirectShowLib;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UaidReader.OCRB
{
    public class DeviceInfo
    {
        public int Index { get; private set; }
        public string Name { get; private set; }
        public string DevId { get; private set; }

        public Size[] Resolutions { get; private set; }
        public Size MaxResolution { get; private set; }
        private DeviceInfo(int Index, string Name, string DevId, Size[] Resolutions)
        {
            this.Index = Index;
            this.Name = Name;
            this.DevId = DevId;
            this.Resolutions = Resolutions;

            // With no sizes, MaxResolution stays 0x0.
            if (Resolutions != null && Resolutions.Length > 0)
            {
                int MaxWidth = this.Resolutions.Max(size => size.Width);
                // Widest width first, then the tallest height at that width: {640x480, 1280x720,
                // 1280x960} gives 1280x960.
                int MaxHeight = this.Resolutions.Where(size => size.Width == MaxWidth).Max(size => size.Height);
                MaxResolution = new Size(MaxWidth, MaxHeight);
            }
        }

        public override string ToString() => Name;

        private static Size[] GetAllAvailableResolution(DsDevice vidDev)
        {
            try
            {
                var maxBitCount = 0;
                var sizes = new List<Size>();

                IBaseFilter sourceFilter;
                (new FilterGraph() as IFilterGraph2).AddSourceFilterForMoniker(vidDev.Mon, null, vidDev.Name, out sourceFilter);

                IEnumMediaTypes mediaTypeEnum;
                // Only the first pin of the capture category is queried.
                var capturePin = DsFindPin.ByCategory(sourceFilter, PinCategory.Capture, 0);
                capturePin.EnumMediaTypes(out mediaTypeEnum);

                var mediaTypes = new AMMediaType[1];
                var videoInfo = new VideoInfoHeader();
                IntPtr fetched = IntPtr.Zero;

                mediaTypeEnum.Next(1, mediaTypes, fetched);
                // Reads one media type at a time until Next leaves the slot null.
                while (mediaTypes[0] != null)
                {
                    // formatPtr is read as a VideoInfoHeader for every media type.
                    System.Runtime.InteropServices.Marshal.PtrToStructure(mediaTypes[0].formatPtr, videoInfo);

                    if (videoInfo.BmiHeader.Size != 0 && videoInfo.BmiHeader.BitCount != 0)
                    {
                        // Sizes are kept only for the highest bit depth seen, and a deeper format
                        // clears earlier entries: 16-bit 640x480 followed by 24-bit 1280x720
                        // leaves only 1280x720.
                        if (videoInfo.BmiHeader.BitCount > maxBitCount)
                        {
                            sizes.Clear();
                            maxBitCount = videoInfo.BmiHeader.BitCount;
                        }

                        sizes.Add(new Size(videoInfo.BmiHeader.Width, videoInfo.BmiHeader.Height));
                    }

                    mediaTypeEnum.Next(1, mediaTypes, fetched);
                }
                return sizes.ToArray();
            }
            catch (Exception)
            {
                // Any failure while querying yields no sizes, which WebCamera.Start rejects as
                // below HD.
                return new Size[0];
            }
        }

        public static DeviceInfo[] GetDevices()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>();
            int i = 0;
            // Index counts devices in enumeration order; WebCamera opens VideoCapture by this
            // index.
            foreach (var device in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
                devices.Add(new DeviceInfo(i++, device.Name, device.DevicePath, GetAllAvailableResolution(device)));
            return devices.ToArray();
        }
    }
}
