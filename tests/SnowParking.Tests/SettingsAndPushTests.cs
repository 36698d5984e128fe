/*
 * Tests the settings tab and push notifications. The phone tests run the app in its own process
 * and split its output on the city logo, so that each piece after the first holds one screen. A
 * second Run on the same PhoneRun reuses that run's preferences file. The in-process tests put a
 * RecordingBus into a SettingsViewModel, or into a private static field of
 * MyFirebaseMessagingService through reflection, and check which messages would be sent.
 */
using System;
using System.IO;
using System.Reflection;
using SnowParking.Droid;
using SnowParking.Droid.Services;
using SnowParking.Helpers;
using SnowParking.Services;
using SnowParking.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace SnowParking.Tests
{
    public class SettingsAndPushTests
    {
        [Fact]
        public void StartOnMapIsSavedAndUsedAtTheNextStart()
        {
            using var phone = new PhoneRun();

            var settings = phone.Run("tap Settings", "toggle startOnMapSwitch", "screen");
            // This second run reads the same preferences file, so the start-on-map setting saved
            // by the first run makes it open on the map.
            var next = phone.Run("screen");

            Assert.Contains("[switch startOnMapSwitch: on]", settings);
            // The build text is the first three parts of the SnowParking.Droid assembly version.
            Assert.Contains($"App Build {typeof(MainActivity).Assembly.GetName().Version.ToString(3)}", settings);
            Assert.Contains("[image TabBarIconMapSelected]", next);
            Assert.Contains("[button] Day 1", next);
        }

        [Fact]
        public void ThePushSwitchStoresItsStateAndTellsTheActivityOncePerChange()
        {
            // A fresh preferences file keeps the push flag set below from meeting any stored
            // value.
            Environment.SetEnvironmentVariable("ESSENTIALS_PREFERENCES", Path.Combine(Path.GetTempPath(), $"snowparking-{Guid.NewGuid():N}.tsv"));
            Preferences.Set(SettingsHelper.IsPushEnabled, true);
            var bus = new RecordingBus();
            var model = new SettingsViewModel(new MockFormsService(), new MapService(), bus);
            model.CurrentTab = Models.TabType.Settings;

            Assert.True(model.IsPushEnabled);
            model.SetIsPushEnabledCommand.Execute(false);
            // The repeated false is not sent again: the expected subscriptions are just false,
            // then true.
            model.SetIsPushEnabledCommand.Execute(false);
            Assert.False(Preferences.Get(SettingsHelper.IsPushEnabled, true));
            model.SetIsPushEnabledCommand.Execute(true);

            Assert.Equal(new[] { false, true }, bus.Subscriptions);
            Assert.True(Preferences.Get(SettingsHelper.IsPushEnabled, false));
        }

        [Fact]
        public void AReceivedPushShowsTheOverlayPostsANotificationAndFetchesAgain()
        {
            using var phone = new PhoneRun();

            var output = phone.Run("tap Settings", "screen", "push Snow emergency|Day 1 starts at 9 pm", "screen", "tap IconCloseX", "screen");
            var screens = output.Split("[image CityLogo]");

            // The token shows four characters, "...", then four more, followed by the hub name, an
            // endpoint, and a registration id made of zeros ending in 1.
            Assert.Matches("Token: .{4}\\.\\.\\..{4} / ntf-snowemergency-prod-001 / .* / Registration Id: 0+1\n", screens[1]);
            Assert.Contains("[notification] Snow emergency: Day 1 starts at 9 pm", output);
            Assert.Contains("Snow emergency\nDay 1 starts at 9 pm\n[button IconCloseX]", screens[2]);
            Assert.DoesNotContain("Day 1 starts at 9 pm", screens[3]);
            // One request comes from start-up and one from the fetch after the push.
            Assert.Equal(2, phone.Server.Requests);
        }

        [Fact]
        public void SwitchingPushOffUnregistersAndIgnoresPushesUntilItIsBackOn()
        {
            using var phone = new PhoneRun();

            var output = phone.Run("tap Settings", "toggle pushAlertsSwitch", "push Ignored|Not shown", "screen", "toggle pushAlertsSwitch", "screen");
            var screens = output.Split("[image CityLogo]");

            Assert.DoesNotContain("Not shown", output);
            Assert.DoesNotContain("Token:", screens[1]);
            Assert.Contains("[switch pushAlertsSwitch: off]", screens[1]);
            Assert.Contains("Token: ", screens[2]);
            Assert.Contains("[switch pushAlertsSwitch: on]", screens[2]);
            // Only the start-up request is made, because the ignored push triggers no fetch.
            Assert.Equal(1, phone.Server.Requests);
        }

        [Fact]
        public void TheTokenLineShowsPartsOfTheTokenAndTheHub()
        {
            var bus = new RecordingBus();
            // The service's bus is a private static field, so it is replaced through reflection.
            typeof(MyFirebaseMessagingService).GetField("_messagePubSubService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, bus);
            var hub = new Tuple<string, string>("hub-name", "Endpoint=sb://namespace.example.net/;...dAccessKeyName=Listen");

            MyFirebaseMessagingService.PublishTokenReceivedMessage(hub, "42", "abcdefghijklmnop");
            // The three-character token produces no message, since exactly one token is expected.
            MyFirebaseMessagingService.PublishTokenReceivedMessage(hub, "43", "abc");

            var token = Assert.Single(bus.Tokens);
            // From "abcdefghijklmnop" the line keeps "abcd" and "lmno", leaving out the final "p".
            // The endpoint is shown only up to "/;...".
            Assert.Equal("Token: abcd...lmno\nhub-name\nEndpoint=sb://namespace.example.net/;...\nRegistration Id: 42", token);
        }
    }
}
