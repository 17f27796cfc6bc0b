using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace UaidReader.ui.Converters
{
    /// <summary>
    /// Image bytes of a data group (JPEG and the other formats WPF decodes) to a bitmap; null when
    /// there are none or they cannot be decoded.
    /// </summary>
    public class BufferToImageSource : IValueConverter
    {
        public static BitmapSource Decode(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
                return null;
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(buffer);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception e)
            {
                LogHelper.Log("[BufferToImageSource]Decode Exception: " + e.Message);
                return null;
            }
        }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Decode(value as byte[]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
