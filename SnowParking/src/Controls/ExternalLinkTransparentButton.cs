/*
 * Button that fills its whole layout slot with no margin and a transparent background, so whatever
 * lies beneath it stays visible.
 */
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class ExternalLinkTransparentButton : Button
    {
        public ExternalLinkTransparentButton()
        {
            Margin = 0;
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;
            BackgroundColor = Color.Transparent;
        }
    }
}
