/*
 * Binding converter that turns a TabType into a visibility flag: it yields true for every tab
 * except Map, so a bound navigation bar is hidden only while the map tab is shown.
 */
namespace SnowParking.Converters
{
    using System;
    using System.Globalization;
    using Models;
    using Xamarin.Forms;

    public class NavBarIsVisibleConverter : IValueConverter
    {
        #region Constructors

        public NavBarIsVisibleConverter()
        {

        }

        #endregion

        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed TabType; any other value, null included, throws
            // here.
            var tabType = (TabType)value;
            return tabType != TabType.Map;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }

        #endregion
    }
}
