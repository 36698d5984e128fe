using System;
using System.Globalization;
using SnowParking.Models;
using Xamarin.Forms;

namespace SnowParking.Converters
{
    // We need to perform logic based on multiple factors for the background color of the safe area for the top of the app on iOS, including:
    // - snow emergency status
    // - tab selected
    public class SafeAreaTopTabAndStatusToBgColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Picks the top safe area colour: dark blue off the map tab, purple on the map tab when
        /// the status is Unknown, otherwise yellow.
        /// </summary>
        public SafeAreaTopTabAndStatusToBgColorConverter() { }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Color defaultColorBlue = (Color)Xamarin.Forms.Application.Current.Resources["BrandDarkBlue"];
            Color purpleColor = (Color)Xamarin.Forms.Application.Current.Resources["SnowStatusPurple"];
            Color yellowColor = (Color)Xamarin.Forms.Application.Current.Resources["SnowStatusYellow"];

            // Both bound values must be present; until then the default blue is shown. Only
            // values[0] and values[1] are null-checked.
            if (values == null || values[0] == null || values[1] == null)
            {
                return defaultColorBlue;
            }

            bool isMapTabSelected = false;
            bool isSnowStatusUnknown = false;

            // Values are matched by type, not position, so the binding order of status and tab
            // does not matter.
            foreach (object value in values)
            {
                if (value is SnowEmergencyStatusType)
                {
                    // Every known status, including NoEmergency, gives yellow.
                    isSnowStatusUnknown = (SnowEmergencyStatusType)value == SnowEmergencyStatusType.Unknown;
                }
                else if (value is TabType)
                {
                    isMapTabSelected = (TabType)value == TabType.Map;
                }
            }

            // The tab check comes first, so off the map tab the status never affects the colour.
            if (!isMapTabSelected)
                return defaultColorBlue;

            if (isSnowStatusUnknown)
                return purpleColor;

            return yellowColor;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Purple only for Unknown, yellow for every other status; this matches the safe area colour on
    /// the map tab.
    /// </summary>
    public class SnowStatusViewStatusToBgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color purpleColor = (Color)Xamarin.Forms.Application.Current.Resources["SnowStatusPurple"];
            Color yellowColor = (Color)Xamarin.Forms.Application.Current.Resources["SnowStatusYellow"];

            // A null value throws on this cast, unlike the margin converter, which handles null.
            var isSnowStatusUnknown = (SnowEmergencyStatusType)value == SnowEmergencyStatusType.Unknown;
            return (isSnowStatusUnknown) ? purpleColor : yellowColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new System.NotImplementedException();
        }
    }

    public class SnowStatusViewStatusToImageSourceConverter : IValueConverter
    {
        bool _shouldUseSmallImage;

        /// <summary>
        /// With shouldUseSmallImage, "Sm" is added before the extension, e.g.
        /// "IconNoSnowEmergencySm.png".
        /// </summary>
        public SnowStatusViewStatusToImageSourceConverter(bool shouldUseSmallImage = false)
        {
            _shouldUseSmallImage = shouldUseSmallImage;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any status other than NoEmergency, ParkingRestrictions and Unknown falls through to
            // the snow emergency icon.
            var status = (SnowEmergencyStatusType)value;

            var smallImageFilenameExtension = (_shouldUseSmallImage) ? "Sm" : "";

            string filename = String.Empty;
            if (status == SnowEmergencyStatusType.NoEmergency)
            {
                // Set filename for no emergency status
                filename = $"IconNoSnowEmergency{smallImageFilenameExtension}.png";
            }
            else if (status == SnowEmergencyStatusType.ParkingRestrictions)
            {
                // Set filename for parking restrictions status
                filename = $"IconParkingRestrictions{smallImageFilenameExtension}.png";
            }
            else if (status == SnowEmergencyStatusType.Unknown)
            {
                // Return null if status is unknown
                return null;
            }
            else
            {
                // Else, set filename to snow emergency status
                filename = $"IconSnowEmergency{smallImageFilenameExtension}.png";
            }

            // The file name must match a bundled image for each status and size variant.
            return ImageSource.FromFile(filename);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new System.NotImplementedException();
        }
    }

    public class SnowStatusViewStatusToLabelMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null status gets the same 60 left margin as a known status, so the label does not
            // jump once the status arrives.
            if (value == null)
            {
                // Set left side margin to 60 to accommodate for the 44 pixel warning icon appearing to the left side or the snow status label.
                // In this scenario, while the Status is being retrieved from the Internet, we don't want the content to appear in the wrong place and then flip
                // to another view after the status is returned.
                return new Xamarin.Forms.Thickness(60, 0, 36, 0);
            }
            else
            {
                var status = (SnowEmergencyStatusType)value;

                if (status == SnowEmergencyStatusType.Unknown)
                {
                    // Unknown shows no icon, so the label only needs a 15 left margin; the right
                    // margin is always 36.
                    return new Xamarin.Forms.Thickness(15, 0, 36, 0);
                }
                else
                {
                    // Set left side margin to 60 to accommodate for the 44 pixel warning icon appearing to the left side or the snow status label.
                    return new Xamarin.Forms.Thickness(60, 0, 36, 0);
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new System.NotImplementedException();
        }
    }

    public class SnowStatusViewStatusToVisibilityConverter : IValueConverter
    {
        bool _isReverseBoolean;

        public SnowStatusViewStatusToVisibilityConverter(bool isReverseBoolean = false)
        {
            _isReverseBoolean = isReverseBoolean;
        }

        /// <summary>
        /// Visible only while the status is Unknown; isReverseBoolean flips this for views that
        /// show when the status is known.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = (SnowEmergencyStatusType)value;

            var isVisible = status == SnowEmergencyStatusType.Unknown;

            return (_isReverseBoolean) ? !isVisible : isVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new System.NotImplementedException();
        }
    }
}
