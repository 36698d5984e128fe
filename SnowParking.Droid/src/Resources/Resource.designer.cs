// Resource ids of the Android head, as Debian's aapt assigns them to Resources/ (aapt package -m
// -M Properties/AndroidManifest.xml -S Resources -I framework-res.apk); the classes and names follow
// Xamarin.Android's Resource.designer.cs.
namespace SnowParking.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int buttoninfo = 0x7f020000;
            public const int buttonlocateme = 0x7f020001;
            public const int buttonsearch = 0x7f020002;
            public const int chevronblue = 0x7f020003;
            public const int chevrondarkgray = 0x7f020004;
            public const int chevrongray = 0x7f020005;
            public const int citylogo = 0x7f020006;
            public const int day1 = 0x7f020007;
            public const int day2 = 0x7f020008;
            public const int day3 = 0x7f020009;
            public const int icon = 0x7f02000a;
            public const int icon_appicon = 0x7f02000b;
            public const int iconclosex = 0x7f02000c;
            public const int iconexternallink = 0x7f02000d;
            public const int iconmappin = 0x7f02000e;
            public const int iconmapthumb = 0x7f02000f;
            public const int iconnosnowemergency = 0x7f020010;
            public const int iconnosnowemergencysm = 0x7f020011;
            public const int iconparkingrestrictions = 0x7f020012;
            public const int iconparkingrestrictionssm = 0x7f020013;
            public const int iconphone = 0x7f020014;
            public const int iconsnowemergency = 0x7f020015;
            public const int iconsnowemergencysm = 0x7f020016;
            public const int iconsocialalerts = 0x7f020017;
            public const int iconsocialfacebook = 0x7f020018;
            public const int iconsocialtwitter = 0x7f020019;
            public const int mapkeygreentexture = 0x7f02001a;
            public const int tabbariconhome = 0x7f02001b;
            public const int tabbariconhomeselected = 0x7f02001c;
            public const int tabbariconmap = 0x7f02001d;
            public const int tabbariconmapselected = 0x7f02001e;
            public const int tabbariconsettings = 0x7f02001f;
            public const int tabbariconsettingsselected = 0x7f020020;
        }

        public partial class Id
        {
            public const int toolbar = 0x7f050000;
        }

        public partial class Layout
        {
            public const int toolbar = 0x7f030000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f040000;
        }
    }
}
