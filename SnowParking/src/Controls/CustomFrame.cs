/*
 * Shadowless frame whose content starts as an empty, horizontally filling stack layout with no
 * spacing and a 30-unit height request.
 */
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class CustomFrame : Frame
    {
        public CustomFrame()
        {
            HasShadow = false;

            var layout = new StackLayout { Spacing = 0, HeightRequest = 30, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            Content = layout;
        }
    }
}
