/*
 * Binding converter that returns true only while the selected tab equals the tab fixed when this
 * instance was constructed.
 */
using System;
using System.Globalization;
using SnowParking.Models;
using Xamarin.Forms;

namespace SnowParking.Converters
{
    public class TabTypeToIsVisibleConverter : IValueConverter
    {
        TabType tabType;

        public TabTypeToIsVisibleConverter(TabType tabType)
        {
            this.tabType = tabType;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a TabType; null or any other type throws on the unboxing cast.
            var selectedTabType = (TabType)value;

            return this.tabType == selectedTabType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new System.NotImplementedException();
        }
    }
}
