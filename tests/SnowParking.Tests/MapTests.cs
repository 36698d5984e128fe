/*
 * Tests the map tab. Most tests start the app in its own process through PhoneRun, feed it
 * notices, type lines such as "tap Map" and "screen", and split the printed output on the settings
 * tab-bar icon so that each piece holds one screen dump. The other tests build MapService or
 * MapViewModel in this process. The view-model tests that read the stored status first point
 * Xamarin.Essentials preferences at a fresh temp file through ESSENTIALS_PREFERENCES, so that no
 * status from another test can reach them. The assertions check the selected day segment, the
 * visible layer names, the info overlay text, the address search and the locate-me warnings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.Geometry;
using SnowParking.Helpers;
using SnowParking.Models;
using SnowParking.Services;
using SnowParking.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace SnowParking.Tests
{
    public class MapTests
    {
        /// <summary>
        /// Five notices with publish and expire hours relative to now. Only "Day two" spans the
        /// present: it was published 8 hours ago and expires in 4. For this same list,
        /// SnowStatusTests expects the stored stage SnowEmergencyDay2.
        /// </summary>
        private static string DayTwoNotices() => NoticesServer.Notices(
            NoticesServer.Notice("Declared", -30, -20),
            NoticesServer.Notice("Day one", -20, -8),
            NoticesServer.Notice("Day two", -8, 4),
            NoticesServer.Notice("Day two done", 4, 8),
            NoticesServer.Notice("Day three", 8, 20));

        [Fact]
        public void TodaysDayIsPreselectedAndATapShowsOrClearsADaysLayer()
        {
            // PhoneRun gives this run its own app process, preferences file and notices server,
            // and Dispose stops the server and deletes the file.
            using var phone = new PhoneRun();
            phone.Server.Json = DayTwoNotices();

            // The second tap on Day 3 deselects the segment it has just selected, so the three
            // dumps show day two, then day three, then nothing.
            var screens = phone.Run("tap Map", "screen", "tap Day 3", "screen", "tap Day 3", "screen").Split("[image TabBarIconSettings]");

            Assert.Contains("[button] Day 2 (selected)", screens[0]);
            Assert.Contains("layers: ParkingDay2;", screens[0]);
            Assert.Contains("[button] Day 3 (selected)", screens[1]);
            Assert.Contains("layers: ParkingDay3;", screens[1]);
            // When no segment is selected, neither any button nor any layer is shown as active.
            Assert.DoesNotContain("(selected)", screens[2]);
            Assert.Contains("layers: ;", screens[2]);
        }

        [Fact]
        public void TheInfoButtonShowsTheDaysParkingRulesUntilClosed()
        {
            using var phone = new PhoneRun();
            phone.Server.Json = DayTwoNotices();

            // After the second dump, Day 3 is picked and its overlay opened, then the user leaves
            // for Home and comes back to the map before the last dump.
            var screens = phone.Run("tap Map", "tap infoButton", "screen", "tap IconCloseX", "screen", "tap Day 3", "tap infoButton", "tap Home", "tap Map", "screen").Split("[image TabBarIconSettings]");

            Assert.Contains("Day 2 Parking Rules\n8 am to 8 pm\n[image Day2]", screens[0]);
            Assert.DoesNotContain("Parking Rules\n", screens[1]);
            // Coming back to the map selects today again, and the open overlay follows.
            Assert.Contains("Day 2 Parking Rules\n8 am to 8 pm\n[image Day2]", screens[2]);
        }

        [Fact]
        public void ASearchedAddressGetsAPinWhoseCalloutShowsTheAddress()
        {
            using var phone = new PhoneRun();

            // Typing "lake" lists the matching addresses, and tapping one closes the search and
            // drops a pin.
            var screens = phone.Run("tap Map", "tap searchButton", "type lake", "screen", "tap 350 Lake St", "tap MyMapView", "screen").Split("[image TabBarIconSettings]");

            Assert.Contains("- 350 Lake St, Brivaro, MN, 55408\n- 1200 Lake St, Brivaro, MN, 55408\n[button IconCloseX]", screens[0]);
            Assert.DoesNotContain("Search Address", screens[1]);
            // The pin and the map centre share one Web Mercator point, and tapping the map view
            // opens the callout with the chosen address.
            Assert.Contains("pins: (-10383900, 5612400); centre: (-10383900, 5612400); callout: 350 Lake St", screens[1]);
        }

        [Fact]
        public void LocateMeWarnsOutsideTheCityAndOffersTheSettingsWithoutPermission()
        {
            // Two separate runs: one gives the device a latitude,longitude far outside the city,
            // the other denies location permission.
            using var outside = new PhoneRun();
            outside.Settings["DEVICE_LOCATION"] = "46.78,-92.1";
            using var denied = new PhoneRun();
            denied.Settings["LOCATION_PERMISSION"] = "Denied";

            Assert.Contains("[toast] Your location is not in Brivaro.", outside.Run("tap Map", "tap locateMeButton"));
            // "ok" answers the confirm dialog, and the app then opens the device settings as its
            // last printed line.
            var output = denied.Run("tap Map", "tap locateMeButton", "ok");
            Assert.Contains("[permission] LocationWhenInUse: Denied\n[confirm] Error: Location services are not enabled", output);
            Assert.EndsWith("[settings] opened\n", output);
        }

        [Fact]
        public async Task SearchResultsAreAtMostSixAddressesInBrivaro()
        {
            var service = new MapService();

            // A blank query returns nothing. Results outside MN are excluded, and the test expects
            // exactly six results for the broad query "St".
            Assert.Empty(await service.GetSearchResults("  "));
            var lake = await service.GetSearchResults("Lake");
            Assert.Equal(new[] { "350 Lake St, Brivaro, MN, 55408", "1200 Lake St, Brivaro, MN, 55408" }, lake.Select(r => r.Label));
            var main = await service.GetSearchResults("Main");
            Assert.DoesNotContain(main, r => r.Label.Contains("WI"));
            Assert.Equal(6, (await service.GetSearchResults("St")).Count);
        }

        [Fact]
        public void OnlyGeometryInsideTheCityIsInIt()
        {
            var service = new MapService();

            // Coordinates are Web Mercator metres. The first point lies inside the city and the
            // second well outside it, and a null geometry counts as not inside.
            Assert.True(service.IsGeometryInZalreren(new MapPoint(-10381850, 5616950, SpatialReferences.WebMercator)));
            Assert.False(service.IsGeometryInZalreren(new MapPoint(-10260800, 5884500, SpatialReferences.WebMercator)));
            Assert.False(service.IsGeometryInZalreren(null));
        }

        /// <summary>
        /// Expected index into SegmentsList for Day 1, Day 2 and Day 3, where -1 means no segment
        /// is selected (FindIndex returns -1 when none matches). Declared and day one select Day 1,
        /// day two selects Day 2, and day two completed and day three select Day 3.
        /// </summary>
        [Theory]
        [InlineData(SnowEmergencyStatusType.NoEmergency, -1)]
        [InlineData(SnowEmergencyStatusType.ParkingRestrictions, -1)]
        [InlineData(SnowEmergencyStatusType.Unknown, -1)]
        [InlineData(SnowEmergencyStatusType.SnowEmergencyDeclared, 0)]
        [InlineData(SnowEmergencyStatusType.SnowEmergencyDay1, 0)]
        [InlineData(SnowEmergencyStatusType.SnowEmergencyDay2, 1)]
        [InlineData(SnowEmergencyStatusType.SnowEmergencyDay2Completed, 2)]
        [InlineData(SnowEmergencyStatusType.SnowEmergencyDay3, 2)]
        public void TheStoredStatusPicksTodaysSegment(SnowEmergencyStatusType status, int segment)
        {
            // A fresh preferences file makes the status set on the next line the only one the view
            // model can read when it is constructed.
            Environment.SetEnvironmentVariable("ESSENTIALS_PREFERENCES", Path.Combine(Path.GetTempPath(), $"snowparking-{Guid.NewGuid():N}.tsv"));
            Preferences.Set(SettingsHelper.SnowStatus, status.ToString());

            var model = new MapViewModel(new MockFormsService(), new MapService(), new MessagePubSubService());

            Assert.Equal(segment, model.SegmentsList.FindIndex(s => s.IsSelected));
        }

        /// <summary>
        /// Segment -1 clears the selection, and the overlay then shows a general title and a hint
        /// in place of hours.
        /// </summary>
        [Theory]
        [InlineData(-1, "Parking Rules", "Choose a day to see its parking rules.\nDay 1 starts at 9 pm on the day a snow emergency is declared.")]
        [InlineData(0, "Day 1 Parking Rules", "9 pm to 6 am")]
        [InlineData(1, "Day 2 Parking Rules", "8 am to 8 pm")]
        [InlineData(2, "Day 3 Parking Rules", "8 am to 8 pm")]
        public void TheOverlayShowsTheSegmentsTitleAndHours(int segment, string title, string hours)
        {
            var model = new MapViewModel(new MockFormsService(), new MapService(), new MessagePubSubService());

            // The segment is set before the info button is pressed, so the overlay opens on that
            // segment's rules.
            model.SetCurrentSegmentCommand.Execute(segment);
            model.InfoButtonCommand.Execute(null);

            Assert.True(model.IsVisibleOverlay);
            Assert.Equal(title, model.OverlayTitle);
            Assert.Equal(hours, model.OverlayHoursText);
        }
    }
}
