using SnowParking.Helpers;
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class TitleLabel : Label
    {
        public TitleLabel()
        {
            // Section title: bold, in the brand blue, with room above to separate it from the
            // section before.
            Margin = new Thickness(30, 30, 30, 10);
            FontAttributes = FontAttributes.Bold;
            TextColor = (Color)Application.Current.Resources["BrandDarkBlue"];
            FontSize = FontHelper.DeviceFontSizeLarge;
        }
    }
}
