// Stand-in for DirectShowLib (the DirectShow wrapper, not served here): only the members that
// UaidReader.OCRB.DeviceInfo calls. There is no DirectShow on this machine, so the video input
// category holds no device and the graph cannot add a source filter.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    public class DsDevice
    {
        public IMoniker Mon { get; private set; }
        public string Name { get; private set; }
        public string DevicePath { get; private set; }

        /// <summary>
        /// No DirectShow devices here: every category is empty.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory) => new DsDevice[0];
    }

    public interface IBaseFilter { }

    public interface IEnumMediaTypes
    {
        int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
    }

    public interface IPin
    {
        int EnumMediaTypes(out IEnumMediaTypes ppEnum);
    }

    public interface IFilterGraph2
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public class FilterGraph : IFilterGraph2
    {
        /// <summary>
        /// Throws on every call here, whereas DirectShowLib hands the call to the DirectShow filter
        /// graph manager and returns its HRESULT.
        /// </summary>
        public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
            => throw new NotSupportedException("DirectShow is not available.");
    }

    public static class DsFindPin
    {
        /// <summary>
        /// Always null here; DirectShowLib searches the filter's pins for the category and index,
        /// and gives null only when none matches.
        /// </summary>
        public static IPin ByCategory(IBaseFilter vSource, Guid PinCategory, int iIndex) => null;
    }

    public class AMMediaType
    {
        public IntPtr formatPtr;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    public class BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
