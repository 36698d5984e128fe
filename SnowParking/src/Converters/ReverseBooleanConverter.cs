/*
 * Value converter that negates a bool in both directions; a null or non-bool value throws on the
 * unboxing cast.
 */
using System;
using System.Globalization;
using SnowParking.Helpers;
using Xamarin.Forms;

namespace SnowParking.Converters
{
    public class ReverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool boolVal = (bool)value;
            return !boolVal;
        }
    }
}
