/*
 * Launches the app inside this process. The preferences go to a fresh file and the status URL
 * points at a local NoticesServer, then the prepared looper and the SnowParking.Droid assembly are
 * passed to Phone and Launch is called. The test then checks that Application.Current is App, that
 * its MainPage is bound to a MainPageModel on the home tab, and that the page's grid shows its
 * HomeView and hides its MapView.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.OS;
using SnowParking.Host;
using SnowParking.Models;
using SnowParking.PageModels;
using SnowParking.Pages;
using SnowParking.Views;
using Xamarin.Forms;
using Xunit;

namespace SnowParking.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheLauncherActivityStartsTheAppOnItsHomeTab()
        {
            using var server = new NoticesServer();
            Environment.SetEnvironmentVariable("ESSENTIALS_PREFERENCES", Path.Combine(Path.GetTempPath(), $"snowparking-{Guid.NewGuid():N}.tsv"));
            Environment.SetEnvironmentVariable("SNOW_STATUS_URL", server.Url);

            new Phone(Looper.Prepare(), Assembly.Load("SnowParking.Droid")).Launch();

            Assert.IsType<App>(Xamarin.Forms.Application.Current);
            var page = Assert.IsType<MainPage>(Xamarin.Forms.Application.Current.MainPage);
            var model = Assert.IsType<MainPageModel>(page.BindingContext);
            Assert.Equal(TabType.Home, model.CurrentTab);
            // The page content is a Grid holding exactly one HomeView and one MapView, whose
            // visibility tells which tab is shown.
            var views = ((Grid)page.Content).Children;
            Assert.True(views.OfType<HomeView>().Single().IsVisible);
            Assert.False(views.OfType<MapView>().Single().IsVisible);
        }
    }
}
