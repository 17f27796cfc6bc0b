/*
 * Joins a bound value and a change date into one display string for a WPF multi-binding. It needs
 * exactly two values, neither unset, and the second must be a DateTime; any other input gives an
 * empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace UaidReader.Desktop.Converters
{
    public class ValueDateMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;

            if (values.Count() == 2 && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue && values[1] is System.DateTime)
            {
                result = $"{values[0]}";
                // DateTime.MinValue counts as no date, so only the first value's text is shown.
                // Any other date is appended on a new line as day, month and four-digit year,
                // separated by spaces.
                if ((DateTime)values[1] != DateTime.MinValue)
                {
                    result += "\nДата внесення змін: " + ((DateTime)values[1]).ToString("dd MM yyyy");
                }
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
