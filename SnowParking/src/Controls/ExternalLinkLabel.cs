/*
 * Bold label with a transparent background, placed at the start of its slot and vertically
 * centered, with 30-unit side margins, the medium device font size and the TextDarkGray resource
 * color, which must exist when it is built.
 */
using SnowParking.Helpers;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class ExternalLinkLabel : Label
    {
        public ExternalLinkLabel()
        {
            Margin = new Thickness(30, 0);
            FontAttributes = FontAttributes.Bold;
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Center;
            BackgroundColor = Color.Transparent;
            TextColor = (Color)Application.Current.Resources["TextDarkGray"];
            FontSize = FontHelper.DeviceFontSizeMedium;
        }
    }
}
