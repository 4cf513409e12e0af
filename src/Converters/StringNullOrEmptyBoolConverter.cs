using System;
using System.Globalization;
using Xamarin.Forms;

namespace NorvoTro.Converters
{
    /// <summary>
    /// True when the text is not null or empty, for showing a view only when it has something to
    /// show.
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
