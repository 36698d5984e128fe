/*
 * Chooses label font sizes by device class: tablets step one named size up, small phones step one
 * down, and other phones use the named size as is. Whether the phone is small is decided once,
 * when the class is first touched, by comparing App.ScreenWidth with a per-platform threshold, so
 * the screen width must already be set by then; the value read at that moment is kept for the rest
 * of the run. The named sizes themselves are looked up from Xamarin.Forms on every read.
 */
namespace SnowParking.Helpers
{
    using Xamarin.Forms;

    public static class FontHelper
    {
        #region Constant Fields

        private const int iPhoneSixBaseWidth = 375;
        private const int SamsungGalaxyS9 = 360;

        #endregion

        #region Static Fields

        private static bool isDeviceSizeSmall = GetIsDeviceSizeSmall();
        private static bool isPhone = Device.Idiom == TargetIdiom.Phone;
        /// <summary>
        /// Static fields initialize in textual order, so this depends on isPhone being declared
        /// above; if it came first, isPhone would still be false and every device would count as a
        /// tablet.
        /// </summary>
        private static bool isTablet = !IsPhone;

        #endregion

        #region Public Properties

        public static double DeviceFontSizeLarge =>
            IsTablet ? FontSizeExtraLarge
            : IsDeviceSizeDefault ? FontSizeLarge : FontSizeMedium;


        public static double DeviceFontSizeMedium =>
            IsTablet ? FontSizeLarge
            : IsDeviceSizeDefault ? FontSizeMedium : FontSizeSmall;


        /// <summary>
        /// Micro has no smaller named size, so small phones get two points below Micro instead.
        /// </summary>
        public static double DeviceFontSizeMicro =>
            IsTablet ? FontSizeSmall
            : IsDeviceSizeDefault ? FontSizeMicro : FontSizeMicro - 2;


        public static double DeviceFontSizeSmall =>
            IsTablet ? FontSizeMedium
            : IsDeviceSizeDefault ? FontSizeSmall : FontSizeMicro;


        public static double FontSizeExtraLarge => Device.GetNamedSize(NamedSize.Title, typeof(Label));


        public static double FontSizeLarge => Device.GetNamedSize(NamedSize.Large, typeof(Label));


        public static double FontSizeMedium => Device.GetNamedSize(NamedSize.Medium, typeof(Label));


        public static double FontSizeMicro => Device.GetNamedSize(NamedSize.Micro, typeof(Label));


        public static double FontSizeSmall => Device.GetNamedSize(NamedSize.Small, typeof(Label));


        public static bool IsDeviceSizeDefault => !IsDeviceSizeSmall;


        public static bool IsDeviceSizeSmall => isDeviceSizeSmall;

        public static bool IsPhone => isPhone;

        public static bool IsTablet => isTablet;

        #endregion

        #region Methods

        public static bool GetIsDeviceSizeSmall()
        {
            // Android counts as small below 360 wide, any other platform below 375; for example, a
            // width of 320 on iOS is small, while 370 is small on iOS but not on Android.
            return App.IsAndroid() ? App.ScreenWidth < SamsungGalaxyS9 : App.ScreenWidth < iPhoneSixBaseWidth;
        }

        #endregion
    }
}
