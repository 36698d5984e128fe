/*
 * Image that shows IconExternalLink.png, sits at the end of its slot, is vertically centered and
 * is inset 30 units on each side.
 */
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class ExternalLinkIcon : Image
    {
        public ExternalLinkIcon()
        {
            Margin = new Thickness(30, 0);
            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.Center;
            Source = ImageSource.FromFile("IconExternalLink.png");
        }
    }
}
