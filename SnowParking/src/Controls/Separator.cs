/*
 * Draws a one-unit gray line that runs horizontally or vertically, depending on IsHorizontal.
 */
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class Separator : BoxView
    {
        public const int SeparatorFixedSize = 1;

        /// <summary>
        /// Defaults to false, but neither orientation's layout is applied until IsHorizontal is
        /// assigned, because the constructor only sets the color.
        /// </summary>
        private bool isHorizontal;

        public Separator()
        {
            BackgroundColor = (Color)Application.Current.Resources["BorderGray"];
        }

        private void UpdateLayout()
        {
            if (IsHorizontal)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                VerticalOptions = LayoutOptions.Start;
                HeightRequest = SeparatorFixedSize;
            }
            else
            {
                HorizontalOptions = LayoutOptions.Start;
                VerticalOptions = LayoutOptions.FillAndExpand;
                WidthRequest = SeparatorFixedSize;
            }
        }

        public bool IsHorizontal
        {
            get => isHorizontal;
            set
            {
                isHorizontal = value;
                UpdateLayout();
            }
        }
    }
}
