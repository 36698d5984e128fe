/*
 * Label preset with the medium device font size, the TextDarkGray app resource color and 30-unit
 * side margins.
 */
using SnowParking.Helpers;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class DescriptionLabel : Label
    {
        public DescriptionLabel()
        {
            FontSize = FontHelper.DeviceFontSizeMedium;
            TextColor = (Color)Application.Current.Resources["TextDarkGray"];
            Margin = new Thickness(30, 0);
        }
    }
}
