/*
 * Tests how the notices feed becomes the app's snow emergency stage. The phone tests serve a feed,
 * read the home banner and the status overlay, and can point this process's preferences at the
 * run's file to read the stored status. The in-process tests create MainPageModel with
 * GetUninitializedObject, which skips its constructor, and call its private methods
 * GetSnowEmergencyStatusType and GetShouldCheckForSnowUpdates through reflection. WebService is
 * tested directly against a NoticesServer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SnowParking.Helpers;
using SnowParking.Models;
using SnowParking.PageModels;
using SnowParking.Services;
using Xamarin.Essentials;
using Xunit;

namespace SnowParking.Tests
{
    public class SnowStatusTests
    {
        [Fact]
        public void ServedNoticesGiveTheStageTheBannerAndTheStoredStatus()
        {
            using var phone = new PhoneRun();
            phone.Server.Json = NoticesServer.Notices(
                NoticesServer.Notice("Declared", -30, -20),
                NoticesServer.Notice("Day one", -20, -8),
                NoticesServer.Notice("Day two", -8, 4),
                NoticesServer.Notice("Day two done", 4, 8),
                NoticesServer.Notice("Day three", 8, 20));

            var screen = phone.Run("screen", "tap snowStatusButton", "screen", "tap Day two link", "tap IconCloseX", "screen");

            // The banner is the first line after the snow-emergency icon.
            var banner = screen.Split("[image IconSnowEmergencySm]")[1].Trim().Split('\n')[0];
            Assert.Equal("Day two", banner);
            Assert.Contains("Day two text", screen);
            Assert.Contains("Last updated ", screen);
            Assert.Contains("[browser] https://www.citysnow.example/Day-two", screen);
            // Exactly one dump holds a close button: the overlay is open after snowStatusButton,
            // stays open after the link opens the browser, and is gone after IconCloseX.
            Assert.Single(screen.Split("[button IconCloseX]").Skip(1));
            // Pointing ESSENTIALS_PREFERENCES at the run's file lets this process read what the
            // app stored there.
            Environment.SetEnvironmentVariable("ESSENTIALS_PREFERENCES", phone.PreferencesFile);
            Assert.Equal("SnowEmergencyDay2", Preferences.Get(SettingsHelper.SnowStatus, null));

            // A single notice that is not yet active is parking restrictions, and is shown.
            using var restrictions = new PhoneRun();
            // A single notice published 10 hours from now.
            restrictions.Server.Json = NoticesServer.Notices(NoticesServer.Notice("Restrictions", 10, 20));
            Assert.Contains("Restrictions\nRestrictions text", restrictions.Run("tap snowStatusButton", "screen"));
        }

        [Fact]
        public void AFailedReadShowsTheUnknownStatusWithTheCallButton()
        {
            using var phone = new PhoneRun();
            // Every request now gets a 404 with no body.
            phone.Server.StatusCode = 404;

            var screen = phone.Run("tap snowStatusButton", "screen", "tap Call Us", "tap Twitter");

            Assert.Contains("Snow Status Unknown", screen);
            Assert.Contains("Follow us for snow emergency updates:", screen);
            Assert.Contains("[dialer] 5555550100", screen);
            Assert.Contains("[browser] https://mobile.twitter.com/examplecitysnow", screen);
        }

        [Fact]
        public void SleepStopsThePollAndResumeFetchesAtOnce()
        {
            using var phone = new PhoneRun();

            // Each sleep makes no request and resume fetches at once, so the server counts only
            // the start-up request and the resume request.
            var screen = phone.Run("sleep", "sleep", "resume", "screen");

            // Start and resume fetch; sleep, twice, fetches nothing.
            Assert.Equal(2, phone.Server.Requests);
            Assert.Contains("[image IconNoSnowEmergencySm]\nNo Snow Emergency\n", screen);
        }

        public static IEnumerable<object[]> Stages()
        {
            Notice Notice(double publishHours, double expireHours) =>
                new Notice { PublishDate = DateTime.Now.AddHours(publishHours), ExpireDate = DateTime.Now.AddHours(expireHours) };
            // One notice spanning now (from -100 to +100 hours) plus four back-to-back 10-hour
            // notices starting at shift. With Emergency(-15), the windows are -15..-5, -5..5,
            // 5..15 and 15..25, so now falls in the second of the four, which gives Day 2. With -5
            // it falls in the first (Day 1), with 5 in none yet (Declared), and with -25 in the
            // third (Day 2 completed).
            List<Notice> Emergency(double shift) => new List<Notice>
            {
                Notice(-100, 100), Notice(shift + 0, shift + 10), Notice(shift + 10, shift + 20), Notice(shift + 20, shift + 30), Notice(shift + 30, shift + 40),
            };

            yield return new object[] { new List<Notice>(), SnowEmergencyStatusType.NoEmergency };
            yield return new object[] { new List<Notice> { Notice(10, 20) }, SnowEmergencyStatusType.ParkingRestrictions };
            // An expired notice next to a future one gives no emergency, whereas the future notice
            // alone gives parking restrictions.
            yield return new object[] { new List<Notice> { Notice(-20, -10), Notice(10, 20) }, SnowEmergencyStatusType.NoEmergency };
            yield return new object[] { Emergency(5), SnowEmergencyStatusType.SnowEmergencyDeclared };
            yield return new object[] { Emergency(-5), SnowEmergencyStatusType.SnowEmergencyDay1 };
            yield return new object[] { Emergency(-15), SnowEmergencyStatusType.SnowEmergencyDay2 };
            yield return new object[] { Emergency(-25), SnowEmergencyStatusType.SnowEmergencyDay2Completed };
            var day3 = Emergency(-35);
            // With shift -35, the fourth short notice spans now. The third is moved to -15..-5
            // hours, and the expected stage is Day 3.
            day3[3] = Notice(-15, -5);
            yield return new object[] { day3, SnowEmergencyStatusType.SnowEmergencyDay3 };
            var over = Emergency(-45);
            // With shift -45, no short notice spans now. The third is again moved to -15..-5
            // hours, and the expected stage is no emergency.
            over[3] = Notice(-15, -5);
            yield return new object[] { over, SnowEmergencyStatusType.NoEmergency };
        }

        [Theory]
        [MemberData(nameof(Stages))]
        public void TheNoticeListGivesTheStage(List<Notice> notices, SnowEmergencyStatusType expected)
        {
            // Skipping the constructor means no services are needed, because only the private
            // method is called.
            var model = RuntimeHelpers.GetUninitializedObject(typeof(MainPageModel));
            var stage = typeof(MainPageModel).GetMethod("GetSnowEmergencyStatusType", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal(expected, stage.Invoke(model, new object[] { notices }));
        }

        [Fact]
        public void AFetchWaitsOutTheSixtySecondIntervalUnlessTheTimeWasCleared()
        {
            Environment.SetEnvironmentVariable("ESSENTIALS_PREFERENCES", Path.Combine(Path.GetTempPath(), $"snowparking-{Guid.NewGuid():N}.tsv"));
            var model = RuntimeHelpers.GetUninitializedObject(typeof(MainPageModel));
            var shouldCheck = typeof(MainPageModel).GetMethod("GetShouldCheckForSnowUpdates", BindingFlags.NonPublic | BindingFlags.Instance);
            bool ShouldCheck() => (bool)shouldCheck.Invoke(model, null);
            // The stored last-update time is written in this format below.
            var format = "dddd MMMM dd, yyyy, h:mm tt";

            Assert.True(ShouldCheck());
            Assert.True(ShouldCheck());
            // On a fresh preferences file the test expects two checks to pass and the third to be
            // refused.
            Assert.False(ShouldCheck());
            Preferences.Set(SettingsHelper.LastUpdatedSnowStatus, DateTime.Now.AddSeconds(-120).ToString(format));
            // A stored time 120 seconds old is past the sixty-second interval, so a fetch is
            // allowed again.
            Assert.True(ShouldCheck());
            Preferences.Set(SettingsHelper.LastUpdatedSnowStatus, "");
            Assert.True(ShouldCheck());
        }

        [Fact]
        public async Task AFailedReadIsNullAndAnEmptyListIsNoNotices()
        {
            using var server = new NoticesServer();
            var service = new WebService();

            // The default feed is an empty notices array and gives an empty list. A wrong shape, a
            // 500 response and a closed server each give null.
            Assert.Empty(await service.GetNotices(server.Url));
            server.Json = "{\"notices\": 5}";
            Assert.Null(await service.GetNotices(server.Url));
            server.StatusCode = 500;
            Assert.Null(await service.GetNotices(server.Url));
            server.Dispose();
            Assert.Null(await service.GetNotices(server.Url));
        }
    }
}
