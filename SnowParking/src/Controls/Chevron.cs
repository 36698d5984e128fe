/*
 * Image that shows a gray, dark gray or blue chevron picked by ChevronType; each time ChevronType
 * is set, the source and size request are reapplied.
 */
using Xamarin.Forms;

namespace SnowParking.Controls
{
    public class Chevron : Image
    {
        ChevronType chevronType;

        public Chevron()
        {
        }

        public ChevronType ChevronType
        {
            get
            {
                return chevronType;
            }
            set
            {
                chevronType = value;
                UpdateLayout();
            }
        }

        /// <summary>
        /// Every case requests 11 by 16 and only the file changes. Gray and any unlisted value get
        /// ChevronGray.png. Until ChevronType is set, no source loads, because the constructor does
        /// not call this.
        /// </summary>
        void UpdateLayout()
        {
            switch (chevronType)
            {
                case ChevronType.Blue:
                    HeightRequest = 16;
                    WidthRequest = 11;
                    Source = ImageSource.FromFile("ChevronBlue.png");
                    break;
                case ChevronType.DarkGray:
                    HeightRequest = 16;
                    WidthRequest = 11;
                    Source = ImageSource.FromFile("ChevronDarkGray.png");
                    break;
                case ChevronType.Gray:
                default:
                    HeightRequest = 16;
                    WidthRequest = 11;
                    Source = ImageSource.FromFile("ChevronGray.png");
                    break;
            }
        }
    }
}
