/*
 * Tests the tab bar, the home tab's links and two helpers. The phone tests drive the app in its
 * own process. The link test collects every printed browser and dialer line and compares them, in
 * order, with the UrlHelper constants, where tel: links appear as the dialer with the number and
 * all other links as the browser. The helper tests run in this process after Looper.Prepare and
 * Forms.Init: GoToUrl runs with a RecordingBus in its static field and the console captured, and
 * the safe-area converter runs with three colour resources on a new Application.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.OS;
using SnowParking.Converters;
using SnowParking.Helpers;
using SnowParking.Models;
using SnowParking.Services;
using Xamarin.Forms;
using Xunit;

namespace SnowParking.Tests
{
    public class TabsAndHomeTests
    {
        [Fact]
        public void TheTabBarShowsOneTabAndHidesTheNavBarOnMap()
        {
            using var phone = new PhoneRun();

            // The marker leaves out the closing bracket, so it also matches any icon name that
            // begins with it.
            var screens = phone.Run("tap Map", "screen", "tap Settings", "screen", "tap Home", "screen").Split("[image TabBarIconSettings");

            Assert.Contains("[button] Day 2", screens[0]);
            // On the map tab the city logo and the home content are absent.
            Assert.DoesNotContain("[image CityLogo]", screens[0]);
            Assert.DoesNotContain("View map", screens[0]);
            Assert.Contains("General Settings", screens[1]);
            Assert.Contains("[image CityLogo]", screens[1]);
            Assert.DoesNotContain("[button] Day 2", screens[1]);
            Assert.Contains("View map", screens[2]);
            Assert.DoesNotContain("General Settings", screens[2]);
        }

        [Fact]
        public void TheHomeTabsLinksOpenTheBrowserTheDialerAndTheMap()
        {
            using var phone = new PhoneRun();

            var output = phone.Run("tap Parking Rules", "tap alertsButton", "tap Impound Lot", "tap Sidewalk Shoveling", "tap Report an Issue",
                "tap Español", "tap Hmoob", "tap Somaaliga", "tap Oromo", "tap Tiếng Việt", "tap Call Hotline", "tap Call 311",
                "tap Facebook", "tap Twitter", "tap alertsButton2", "tap View map", "screen");

            var expected = new[]
            {
                UrlHelper.GeneralInfoParkingRules, UrlHelper.GeneralInfoSignUpForAlerts, UrlHelper.GeneralInfoImpoundLot,
                UrlHelper.GeneralInfoSidewalkShoveling, UrlHelper.GeneralInfoReportAnIssue, UrlHelper.LanguageEspañol,
                UrlHelper.LanguageHmoob, UrlHelper.LanguageSomaaliga, UrlHelper.LanguageOromo, UrlHelper.LanguageVietnamese,
                UrlHelper.ContactUsCallHotLine, UrlHelper.ContactUsCall311, UrlHelper.ContactUsFacebook, UrlHelper.ContactUsTwitter,
                UrlHelper.ContactUsSignUpForAlerts,
            }.Select(u => u.StartsWith("tel:") ? "[dialer] " + u.Substring(4) : "[browser] " + u);
            // Only browser and dialer lines are kept, in the order they were printed.
            var opened = output.Split('\n').Where(l => l.StartsWith("[browser]") || l.StartsWith("[dialer]"));
            Assert.Equal(expected, opened);
            // The final "View map" tap switches to the map tab, which shows the day buttons.
            Assert.Contains("[button] Day 1", output);
        }

        [Fact]
        public void GoToUrlDialsSwitchesTabOrOpensTheBrowser()
        {
            var looper = Looper.Prepare();
            Xamarin.Forms.Forms.Init(null, null);
            var bus = new RecordingBus();
            typeof(UrlHelper).GetField("_messagePubSubService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, bus);
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                // Expected: tel: prints the dialer, tab:Map sends Map, the unknown tab:Elsewhere
                // sends Settings, https prints the browser, and "not a link" does nothing.
                UrlHelper.GoToUrl("tel:5555550111");
                UrlHelper.GoToUrl("tab:Map");
                UrlHelper.GoToUrl("tab:Elsewhere");
                UrlHelper.GoToUrl("https://www.citysnow.example/a");
                UrlHelper.GoToUrl("not a link");
                // The looper is run until idle before the captured output is read.
                looper.RunUntilIdle(TimeSpan.FromMilliseconds(200), TimeSpan.FromSeconds(5));
            }
            finally
            {
                // Console output is restored even when a call throws, so later tests print to the
                // real console.
                Console.SetOut(stdout);
            }

            Assert.Equal(new[] { "[dialer] 5555550111", "[browser] https://www.citysnow.example/a" }, console.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(new[] { TabType.Map, TabType.Settings }, bus.Tabs);
        }

        [Fact]
        public void TheTopSafeAreaIsBlueOffTheMapAndFollowsTheStatusOnIt()
        {
            Looper.Prepare();
            Xamarin.Forms.Forms.Init(null, null);
            Xamarin.Forms.Application.Current = new Xamarin.Forms.Application();
            Xamarin.Forms.Application.Current.Resources["BrandDarkBlue"] = Color.Blue;
            Xamarin.Forms.Application.Current.Resources["SnowStatusPurple"] = Color.Purple;
            Xamarin.Forms.Application.Current.Resources["SnowStatusYellow"] = Color.Yellow;
            var converter = new SafeAreaTopTabAndStatusToBgColorConverter();
            object Colour(params object[] values) => converter.Convert(values, typeof(Color), null, CultureInfo.InvariantCulture);

            // Off the map the colour is blue whatever the status. On the map, Unknown gives purple
            // and NoEmergency gives yellow, whichever order the tab and status arrive in, and a
            // null status gives blue.
            Assert.Equal(Color.Blue, Colour(TabType.Home, SnowEmergencyStatusType.Unknown));
            Assert.Equal(Color.Purple, Colour(TabType.Map, SnowEmergencyStatusType.Unknown));
            Assert.Equal(Color.Yellow, Colour(SnowEmergencyStatusType.NoEmergency, TabType.Map));
            Assert.Equal(Color.Blue, Colour(TabType.Map, null));
        }
    }
}
