/*
 * Fixed header bar: one 52-unit row with a blue background, aligned to the top, with CityLogo.png
 * centered at 36 units high.
 */
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class CustomNavBar : ContentView
    {
        public CustomNavBar()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.FromHex("#FF366da8"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
            };
            // The row height is absolute, so the bar stays 52 units tall whatever the logo size;
            // centering the 36-unit logo leaves 8 units above and below.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength (52, GridUnitType.Absolute) });

            var image = new Image()
            {
                Source = "CityLogo.png",
                HeightRequest = 36,
                Margin = new Thickness( 0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            grid.Children.Add(image, 0, 0);

            Content = grid;
        }
    }
}
