/*
 * Picks a tab bar icon. Each instance is tied to one tab and, given the currently selected tab,
 * returns that tab's icon, using the Selected variant when the two match.
 */
using System;
using System.Globalization;
using SnowParking.Models;
using Xamarin.Forms;

namespace SnowParking.Converters
{
    public class TabTypeToImageSourceConverter : IValueConverter
    {
        TabType _tabType;

        public TabTypeToImageSourceConverter(TabType tabType)
        {
            _tabType = tabType;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedTabType = (TabType)value;

            string isSelectedStr = (_tabType == selectedTabType) ? "Selected" : "";

            // For the Map tab with Map selected, this gives TabBarIconMapSelected.png, and
            // otherwise TabBarIconMap.png. Renaming an enum member changes the expected file name.
            string filename = $"TabBarIcon{_tabType.ToString()}{isSelectedStr}.png";

            return ImageSource.FromFile(filename);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new System.NotImplementedException();
        }
    }
}
