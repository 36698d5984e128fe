/*
 * Disabled 40×10 box with a corner radius of 5, half its height, which makes it a vertically
 * centered pill-shaped color swatch.
 */
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class MapLegendColorView : BoxView
    {
        public MapLegendColorView()
        {
            HeightRequest = 10;
            VerticalOptions = LayoutOptions.Center;
            CornerRadius = 5;
            WidthRequest = 40;
            IsEnabled = false;
        }
    }
}
