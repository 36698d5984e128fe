/*
 * Compares the tab fixed at construction with the selected tab from the binding and returns a
 * colour, so each tab label needs its own converter instance.
 */
using System;
using System.Globalization;
using SnowParking.Models;
using Xamarin.Forms;

namespace SnowParking.Converters
{
    /// <summary>
    /// Colours the label of the tab this converter was built for: BrandDarkBlue when selected,
    /// IconGray otherwise.
    /// </summary>
    public class TabTypeToColorConverter : IValueConverter
    {
        TabType _tabType;

        public TabTypeToColorConverter(TabType tabType)
        {
            _tabType = tabType;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a TabType for this cast to succeed.
            var selectedTabType = (TabType)value;

            // Both colours are looked up in the application resources on every call, so both keys
            // must exist there.
            Color brandDarkBlueColor = (Color)Xamarin.Forms.Application.Current.Resources["BrandDarkBlue"];
            Color defaultColor = (Color)Xamarin.Forms.Application.Current.Resources["IconGray"];

            // Example: a converter built with TabType.Map gives BrandDarkBlue only while Map is
            // selected.
            Color textColor = (_tabType == selectedTabType) ? brandDarkBlueColor : defaultColor;

            return textColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new System.NotImplementedException();
        }
    }
}
