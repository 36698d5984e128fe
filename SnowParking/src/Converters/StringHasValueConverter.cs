/*
 * Binding converter that turns a string into a bool through the HasValue extension, for tying a
 * view to whether some text is present.
 */
using System;
using System.Globalization;
using SnowParking.Extensions;
using Xamarin.Forms;

namespace SnowParking.Converters
{
    public class StringHasValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value throws on the cast; null passes through to HasValue, since
            // extension methods can be called on a null reference.
            var converted = ((string)value).HasValue();
            return converted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new System.NotImplementedException();
        }
    }
}
