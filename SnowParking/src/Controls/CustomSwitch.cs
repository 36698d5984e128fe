/*
 * Switch preset to a 32-unit height request, centered vertically, right-aligned and kept 30 units
 * from the right edge.
 */
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class CustomSwitch : Switch
    {
        public CustomSwitch()
        {
            HeightRequest = 32;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.End;
            Margin = new Thickness(0, 0, 30, 0);
        }
    }
}
